/*
 * Parameter items that host a custom control created by full type name through ActivatorWrap.
 * ExternPanal creates its control once in Init on the WPF dispatcher. ExternPanalF creates it
 * lazily on first read and drops it after each showing, so the next read builds a new one. Created
 * controls implementing IParentNode get the item as their parent. None of these items exchange
 * values with the module: GetParamUnit and SetParamUnit return 0.
 */
using Dorderix.Util;
using Dorderix.Xml;
using System;
using System.Windows;
using System.Xml;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 用户控件
    /// </summary>
    public class ExternPanal : NameValueItem
    {
        private object CurValue;

        /// <summary>
        /// 类型全称
        /// </summary>
        public string ExternPanalFullName;

        /// <summary>
        /// NaN is the WPF value for an unset height, which leaves the panel's size to the layout.
        /// </summary>
        public double PanalHeight = Double.NaN;

        public override BaseNode Init(XmlNode node)
        {
            // The control is created only when a type name is set and a WPF Application is
            // running, on that application's dispatcher thread; any failure is rethrown as an
            // exception carrying the localized item name.
            base.Init(node);
            if (!String.IsNullOrEmpty(ExternPanalFullName))
            {
                try
                {
                    if (System.Windows.Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            CurValueA = ActivatorWrap.CreateInstance(ExternPanalFullName);
                            if (CurValueA is IParentNode)
                                (CurValueA as IParentNode).SetParentNode(this);
                        });
                    }
                }
                catch
                {
                    throw new Exception(Apps.Localization.AppLocalizationService.GetLang(Name) + Apps.Localization.AppLocalizationService.GetLang("目标生成失败") + " !");
                }
            }
            return this;
        }

        /// <summary>
        /// 值的接口
        /// </summary>
        public object CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                CurValue = value;
                OnPropertyChanged("CurValueA");
            }
        }

        public double PanalHeightA
        {
            get
            {
                return PanalHeight;
            }
            set
            {
                PanalHeight = value;
                OnPropertyChanged("PanalHeightA");
            }
        }

        /// <summary>
        /// 重载
        /// </summary>
        /// <returns></returns>
        public override int GetParamUnit()
        {
            //由于算子节点没有，所以读取算子默认值
            return 0;
        }

        /// <summary>
        /// 重载
        /// </summary>
        /// <returns></returns>
        public override int SetParamUnit()
        {
            return 0;
        }
    }

    /// <summary>
    /// 用户控件，CurValue不能被序列化
    /// </summary>
    public class ExternPanalF : NameValueItem
    {
        private object CurValue;

        /// <summary>
        /// 类型全称
        /// </summary>
        public string ExternPanalFullName;

        /// <summary>
        /// 重载
        /// </summary>
        public override string DisplayType
        {
            get
            {
                return "ExternPanal";
            }
        }

        public double PanalHeight = Double.NaN;

        /// <summary>
        /// 值的接口
        /// </summary>
        public object CurValueA
        {
            get
            {
                // Created on demand from ExternPanalFullName; because OnShownFinish clears the
                // field, every new showing gets a fresh instance.
                if (CurValue == null)
                {
                    CurValue = ActivatorWrap.CreateInstance(ExternPanalFullName);
                    if (CurValue is IParentNode)
                        (CurValue as IParentNode).SetParentNode(this);
                }
                return CurValue;
            }
        }

        public double PanalHeightA
        {
            get
            {
                // A stored 0 is treated as unset and turned into NaN.
                if (PanalHeight == 0)
                    PanalHeight = Double.NaN;
                return PanalHeight;
            }
            set
            {
                // Since NaN never equals itself, assigning NaN always raises the notification.
                if (PanalHeight != value)
                {
                    PanalHeight = value;
                    OnPropertyChanged("PanalHeightA");
                }
            }
        }

        /// <summary>
        /// 重载
        /// </summary>
        public override void OnShownFinish()
        {
            base.OnShownFinish();
            CurValue = null;
        }

        /// <summary>
        /// 重载
        /// </summary>
        /// <returns></returns>
        public override int GetParamUnit()
        {
            //由于算子节点没有，所以读取算子默认值
            return 0;
        }

        /// <summary>
        /// 重载
        /// </summary>
        /// <returns></returns>
        public override int SetParamUnit()
        {
            return 0;
        }
    }

    /// <summary>
    /// 用户控件，可以显示两个图标
    /// </summary>
    public class ExternPanalFM : ExternPanal
    {
        /// <summary>
        /// Second type name kept for a configuration panel; this class adds no behaviour of its
        /// own.
        /// </summary>
        public string ConfigPanalFullName;
    }
}
