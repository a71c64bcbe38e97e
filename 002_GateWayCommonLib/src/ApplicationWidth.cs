/*
 * Keeps two column widths on one shared instance and raises a change notification when either is
 * set, so that bound controls can resize when the UI language changes. UpdateWidth reads the
 * "Language" setting and sets both widths, and until it is called the widths keep their
 * Chinese-layout starting values.
 */
using GateWay.Data;
using Apps.Localization;

namespace GateWayCommonLib
{
    /// <summary>ApplicationWidth.cs 的返回信息类，主要用于通知软件实时更新控件宽度</summary>
    public class ApplicationWidth : NotifyPropertyChangedBaseNode
    {
        static readonly ApplicationWidth instance = new ApplicationWidth();
        /// <summary>单例类对象</summary>
        public static ApplicationWidth Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// These starting values equal the Chinese-layout widths.
        /// </summary>
        private double _childLeftWidth = 100;
        private double _childWidth = 300;

        /// <summary>左边控件列宽度</summary>
        public double ChildLeftWidth
        {
            get
            { return _childLeftWidth; }
            // The notification is raised on every set, even when the value is unchanged.
            set { _childLeftWidth = value; OnPropertyChanged("ChildLeftWidth"); }
        }

        /// <summary>右边控件列宽度</summary>
        public double ChildWidth
        {
            get
            { return _childWidth; }
            set { _childWidth = value; OnPropertyChanged("ChildWidth"); }

        }

        /// <summary>中文指令宽度</summary>
        private double CustomParamCHWidth = 100;
        /// <summary>英文指令宽度</summary>
        private double CustomParamENWidth = 170;
        /// <summary>中文控件总宽度</summary>
        private double CustomParamCHAllWidth = 300;
        /// <summary>英文控件总宽度</summary>
        private double CustomParamENAllWidth = 370;

        /// <summary>更新指令框宽度</summary>
        public void UpdateWidth()
        {
            UpdateControlWidth();
            UpdateControlLeftWidth();
        }

        /// <summary>更新左边的控件宽度</summary>
        public void UpdateControlLeftWidth()
        {

            // Only the exact value "English" selects the English width, which gives 170. Any other
            // value gives 100.
            ChildLeftWidth = AppLocalizationService.GetLang("Language") == "English" ? CustomParamENWidth : CustomParamCHWidth;
        }
        /// <summary>更新控件宽度</summary>
        public void UpdateControlWidth()
        {
            // This uses the same test as the left width: "English" gives 370, and anything else
            // gives 300.
            ChildWidth = AppLocalizationService.GetLang("Language") == "English" ? CustomParamENAllWidth : CustomParamCHAllWidth;
        }
    }
}
