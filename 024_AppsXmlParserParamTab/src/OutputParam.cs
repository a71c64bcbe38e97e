/*
 * Declares node types for output parameter lists. OutputParam and VarCacheOutputParam add nothing
 * to NameValueItem, while the others carry command names that the view binds to add buttons. Every
 * A-suffixed setter writes its field and raises a change notice on each set, with no equality
 * test.
 */
namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 输出参数
    /// </summary>
    public class OutputParam : NameValueItem
    {
    }
    /// <summary>
    /// 输出参数
    /// </summary>
    public class CustomizeOutputParam : NameValueItem
    {
        /// <summary>添加参数命令名</summary>
        public string AddParamCommandName;
        /// <summary>添加参数命令名（可绑定UI使用）</summary>
        public string AddParamCommandNameA
        {
            get
            {
                return AddParamCommandName;
            }
            set
            {
                // Only stored and announced; this class does not run the command.
                AddParamCommandName = value;
                OnPropertyChanged("AddParamCommandNameA");
            }
        }
    }
    /// <summary>
    /// 输出参数
    /// </summary>
    public class VMGroupOutputParam : NameValueItem
    {
        /// <summary>添加参数命令名</summary>
        public string AddParamCommandName;
        /// <summary>添加点命令名</summary>
        public string AddPointFCommandName;
        /// <summary>添加参数命令名（可绑定UI使用）</summary>
        public string AddParamCommandNameA
        {
            get
            {
                return AddParamCommandName;
            }
            set
            {
                // Independent of AddPointFCommandName; each is set and notified separately.
                AddParamCommandName = value;
                OnPropertyChanged("AddParamCommandNameA");
            }
        }
        /// <summary>添加点命令名（可绑定UI使用）</summary>
        public string AddPointFCommandNameA
        {
            get
            {
                return AddPointFCommandName;
            }
            set
            {
                // Notifies on every set.
                AddPointFCommandName = value;
                OnPropertyChanged("AddPointFCommandNameA");
            }
        }
    }

    /// <summary>
    /// 输出参数
    /// </summary>
    public class CustomizeOutputParamForMeasure : NameValueItem
    {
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
                // Notifies on every set.
                CommandName = value;
                OnPropertyChanged("CommandNameA");
            }
        }
    }

    /// <summary>
    /// 输出参数
    /// </summary>
    public class VarCacheOutputParam : NameValueItem
    {
    }
}
