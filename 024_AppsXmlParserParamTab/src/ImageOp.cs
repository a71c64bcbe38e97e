/*
 * Shows a string value read under Name, with width and height (300 each by default) and an image
 * path that the view binds to. Value and CurValueA are the same string, with no parsing or blank
 * filter, so null and empty values pass through unchanged. GetParamValue resets the state and
 * reads the string. On failure it marks the node Error, reports a failed completion and gets the
 * message prefix from AppLocalizationService.
 */
using System;

using Apps.Data;
using Apps.BaseData;
using Apps.Localization;
using VM.Controls;
using Apps.BaseData;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 图像显示控件
    /// </summary>
    public class ImageOp : NameValueItem
    {
        /// <summary>当前值, 与ComboBox绑定</summary>
        public string CurValue;
        /// <summary>当前值, 可绑定UI使用</summary>
        public string CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                // Notifies on every assignment, even when the text is unchanged.
                CurValue = value;
                OnPropertyChanged("CurValueA");
            }
        }

        /// <summary>值, 作为NameValueItem对象供UI使用</summary>
        public override string Value
        {
            get
            {
                return CurValueA;
            }
            set
            {
                // Unlike the enumeration types, blank input is not ignored here; it replaces the
                // current value.
                CurValueA = value;
            }
        }

        /// <summary>控件宽度</summary>
        public double Width = 300;
        /// <summary>控件宽度，可绑定UI使用</summary>
        public double WidthA
        {
            get
            {
                return Width;
            }
            set
            {
                // Sizes are stored as given, with no lower bound.
                Width = value;
                OnPropertyChanged("WidthA");
            }
        }
        /// <summary>控件高度</summary>
        public double Height = 300;
        /// <summary>控件高度，可绑定UI使用</summary>
        public double HeightA
        {
            get
            {
                return Height;
            }
            set
            {
                Height = value;
                OnPropertyChanged("HeightA");
            }
        }

        /// <summary>图片地址</summary>
        public string ImagePath = "";
        /// <summary>图片地址，可绑定UI使用</summary>
        public string ImagePathA
        {
            get
            {
                return ImagePath;
            }
            set
            {
                // The path is only stored and announced; nothing in this class loads it.
                ImagePath = value;
                OnPropertyChanged("ImagePathA");
            }
        }

        /// <summary>获取该参数节点的值</summary>
        public override void GetParamValue()
        {
            // Reset first so that a successful read clears an earlier Error.
            MyItemState = ItemState.Normal;
            try
            {
                // The (string) cast accepts null but throws for other types, which sends control
                // to the catch below.
                CurValueA = (string)Operation.GetPropertyValueByName(Name);
            }
            catch (Exception ex)
            {
                MyItemState = ItemState.Error;
                // Failure is reported to listeners here; a successful read does not call
                // OnGetValueCompleted in this method.
                OnGetValueCompleted(false);

                //提示
                string strErro = AppLocalizationService.GetLang("Lang_ParamGet", "（获取参数）");
                // The message box is shown only when showErrorMessageBox is set.
                if (showErrorMessageBox) { DorderixMessageBox.Show(strErro + ex.ToString(), MessageIcons.Error); }
            }
        }
    }
}
