/*
 * Boolean parameter whose Value reads and writes CurValueA as text.
 */
namespace GateWay.XmlParser.ParamTab
{
    /// <summary>
    /// bool类型参数
    /// </summary>
    public class Expand : NameValueItem
    {
        /// <summary>
        /// 当前值
        /// </summary>
        public bool CurValue;
        /// <summary>
        /// 当前值
        /// </summary>
        public bool CurValueA { get => CurValue; set { CurValue = value; OnPropertyChanged("CurValueA"); } }

        public override string Value
        {
            get
            {
                return CurValueA.ToString();
            }
            set
            {
                // bool.Parse accepts "true" or "false" in any case and throws for any other text.
                CurValueA = bool.Parse(value);
            }
        }


    }
}
