/*
 * Table header column held as a BaseNode: Width and DisplayName hold the values, and WidthA and
 * DisplayNameA wrap them for binding. Both wrappers raise PropertyChanged on every set, even when
 * the value is unchanged, and ToString gives DisplayName.
 */
using Dorderix.Xml;
using System.ComponentModel;
namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 表格表头节点
    /// </summary>
    public class HeadItem : BaseNode, INotifyPropertyChanged
    {
        #region 成员

        #region xml属性
        public double Width;
        public string DisplayName;
        #endregion
        #endregion

        #region 属性
        #region xml

        public  double WidthA
        {
            get { return this.Width; }
            set
            {
                this.Width = value;
                OnPropertyChanged("WidthA");
            }
        }
        public  string DisplayNameA
        {
            get { return this.DisplayName; }
            set
            {
                this.DisplayName = value;
                OnPropertyChanged("DisplayNameA");
            }
        }
        #endregion
        #endregion

        #region notify
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public and virtual, so code outside the class or in a subclass can raise a notification
        /// for this header.
        /// </summary>
        public virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }
        #endregion
        #region 重载方法
        public override string ToString()
        {
            return DisplayName;
        }
        #endregion
    }
}
