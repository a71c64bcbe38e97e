/*
 * Declares node types for input parameter lists. Apart from NameValueItem itself, they carry only
 * string command names that the view binds to buttons. Each name is a plain field with an
 * A-suffixed property that writes it and raises a change notice on every set, even when the text
 * is unchanged. None of these classes runs a command itself.
 */
namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 输入参数
    /// </summary>
    public class InputParam : NameValueItem
    {
    }
    /// <summary>
    /// 输入参数
    /// </summary>
    public class CustomizeInputParam : NameValueItem
    {
        /// <summary>
        /// Name of the command behind the add-parameter button; this node only carries the text.
        /// </summary>
        public string CommandName;
        /// <summary>添加参数按钮命令名（可绑定UI使用）</summary>
        public string CommandNameA
        {
            get
            {
                return CommandName;
            }
            set
            {
                // Notifies on every set, with no equality test.
                CommandName = value;
                OnPropertyChanged("CommandNameA");
            }
        } 
    }
    /// <summary>
    /// 输入参数
    /// </summary>
    public class CustomizeInputParamForVarCache : NameValueItem
    {
        /// <summary>
        /// Same role as in CustomizeInputParam, kept on its own type.
        /// </summary>
        public string CommandName;
        /// <summary>添加参数按钮命令名（可绑定UI使用）</summary>
        public string CommandNameA
        {
            get
            {
                return CommandName;
            }
            set
            {
                CommandName = value;
                OnPropertyChanged("CommandNameA");
            }
        }
        /// <summary>
        /// A second, independent command name for adding point sets; changing it never affects
        /// CommandName.
        /// </summary>
        public string AddPointCommandName;
        /// <summary>读检输入添加点集命令名（可绑定UI使用）</summary>
        public string AddPointCommandNameA
        {
            get
            {
                return AddPointCommandName;
            }
            set
            {
                // Notifies on every set.
                AddPointCommandName = value;
                OnPropertyChanged("AddPointCommandNameA");
            }
        }
    }
    /// <summary>
    /// 输入参数
    /// </summary>
    public class CustomizeInputParamForGrasp : NameValueItem
    {
        /// <summary>
        /// Add-button command name; it pairs with DelCommandName below, and the two are set
        /// separately.
        /// </summary>
        public string CommandName;
        /// <summary>添加参数按钮命令名（可绑定UI使用）</summary>
        public string CommandNameA
        {
            get
            {
                return CommandName;
            }
            set
            {
                CommandName = value;
                OnPropertyChanged("CommandNameA");
            }
        }
        /// <summary>
        /// Delete-button command name, stored and notified independently of CommandName.
        /// </summary>
        public string DelCommandName;
        /// <summary>删除参数按钮命令名（可绑定UI使用）</summary>
        public string DelCommandNameA
        {
            get
            {
                return DelCommandName;
            }
            set
            {
                DelCommandName = value;
                OnPropertyChanged("DelCommandNameA");
            }
        }
    }

    /// <summary>
    /// 输入参数
    /// </summary>
    public class CustomizeInputParamForMeasure : NameValueItem
    {
        /// <summary>
        /// Add-button command name for the measurement input list.
        /// </summary>
        public string CommandName;
        /// <summary>添加参数按钮命令名（可绑定UI使用）</summary>
        public string CommandNameA
        {
            get
            {
                return CommandName;
            }
            set
            {
                CommandName = value;
                OnPropertyChanged("CommandNameA");
            }
        }
    }
    /// <summary>
    /// 输入参数列表
    /// </summary>
    public class InputParamList : NameValueItem
    {
        /// <summary>添加参数命令名</summary>
        public string AddParamCommandName;
        /// <summary>添加参数命令名（可绑定UI使用）</summary>
        public string AddParamCommandNameA
        {
            // Command name for adding a parameter to the list; it is only stored and announced.
            get
            {
                return AddParamCommandName;
            }
            set
            {
                // Notifies on every set.
                AddParamCommandName = value;
                OnPropertyChanged("AddParamCommandNameA");
            }
        }
    }
}
