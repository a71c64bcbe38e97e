/*
 * Holds a read-only point block: GetParamUnit stores the object read under Name as the data
 * context, and SetParamUnit writes nothing and returns 0. IncValue and DecimalDigits are display
 * settings that the view binds to.
 */
using Apps.Data;
using Apps.BaseData;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Its members match ParamLimit, but the two are separate types, so the view can select a
    /// template by type.
    /// </summary>
    public class PointFLimit : NameValueItem
    {
        /// <summary>点击增加减少值</summary>
        public double IncValue = 1;

        /// <summary>点击增加减少值,可绑定UI使用</summary>
        public double IncValueA
        {
            get { return IncValue; }
            set
            {
                IncValue = value;
                // Notifies on every set.
                OnPropertyChanged("IncValueA");
            }
        }

        /// <summary>小数位数</summary>
        public int DecimalDigits = 3;
        /// <summary>小数位数，可绑定UI使用</summary>
        public int DecimalDigitsA
        {
            get { return DecimalDigits; }
            set
            {
                DecimalDigits = value;
                OnPropertyChanged("DecimalDigitsA");
            }
        }

        /// <summary>数据上下文不公开</summary>
        object DataContext = new object();
        /// <summary>数据上下文，可绑定UI使用</summary>
        public object DataContextA
        {
            get
            {
                return DataContext;
            }
            set
            {
                // Notifies on every set, so the view rebinds to the new object.
                DataContext = value;
                OnPropertyChanged("DataContextA");
            }
        }

        /// <summary>设置参数：不执行任何操作</summary>
        /// <returns>0：成功</returns>
        public override int SetParamUnit()
        {
            // A no-op; callers that treat 0 as success always see success.
            return 0;
        }
        /// <summary>获取该参数节点的值</summary>
        public override int GetParamUnit()
        {
            // There is no try block: a failed read propagates to the caller and leaves the
            // previous context in place.
            DataContextA = Operation.GetPropertyValueByName(Name);

            return 0;
        }
    }
}
