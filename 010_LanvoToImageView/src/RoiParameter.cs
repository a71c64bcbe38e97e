/*
 * Base for ROI parameter objects. It provides change notification and the selection, visibility,
 * label, tag and UI-type state. It maps several render interfaces onto those properties through
 * explicit implementations. Around BaseNode's save and load hooks, it converts the tri-state Sign
 * of any subclass implementing IROISign into the SaveROISign byte before saving, and back after
 * Init. IROIClone delegates to the inherited Clone and casts the result. PastROI throws until a
 * subclass overrides it.
 */
using Dorderix.Xml;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using VMControls.RenderInterface;

namespace LanvoTo.ImageView
{
    public class RoiParameter : BaseNode, INotifyPropertyChanged, Apps.Interface.ITag, IROI, IROIVisible, IROISelectable, IROILabel, IROIPaste, IROIClone, IROIUIType
    {
        /// <summary>
        /// This field is set only in BeforSaveBaseNode and read only in Init, so between those
        /// calls it need not match Sign.
        /// </summary>
        [NoNeedSave]
        public byte SaveROISign = 0;  // 0: 绘制, 1: 屏蔽, 2: 不关注
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 更新配置
        /// </summary>
        /// <param name="propertyName"></param>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public virtual void PastROI(Point center)
        {
            // Subclasses without an override, such as the cross, XY and double-rectangle
            // parameters, throw when pasted.
            throw new NotImplementedException();
        }

        IROI IROIClone.Clone()
        {
            // The as cast yields null instead of throwing when the cloned object does not
            // implement IROI.
            return Clone() as IROI;
        }

        protected override void BeforSaveBaseNode()
        {
            if (this is IROISign)
            {
                var baseParameter = this as IROISign;
                // Sign false maps to 1, null to 2 and true to 0. For null, Sign ?? true is true
                // and its negation is false, so the next test picks 2.
                if (!(baseParameter.Sign ?? true)) SaveROISign = 1;
                else if (baseParameter.Sign == null) SaveROISign = 2;
                else SaveROISign = 0;
            }
            // The byte is set before the base save runs, so the base save sees a value matching
            // the current Sign.
            base.BeforSaveBaseNode();
        }
        /// <summary>
        /// This must follow base.Init, which fills SaveROISign. Any value other than 1 or 2
        /// restores Sign as true; without a SaveROISign element the Sign read from _Sign is kept.
        /// </summary>
        public override BaseNode Init(XmlNode node)
        {
            base.Init(node);
            // The type test leaves parameters that do not implement IROISign untouched.
            if (this is IROISign && node["SaveROISign"] != null)
            {
                var baseParameter = this as IROISign;
                if (SaveROISign == 1) baseParameter.Sign = false;
                else if (SaveROISign == 2) baseParameter.Sign = null;
                else baseParameter.Sign = true;
            }
            return this;
        }

        /// <summary>
        /// 被选中
        /// </summary>
        private bool _IsSelected = false;
        /// <summary>
        /// IRoi接口定义 ROI 的类型说明
        /// </summary>
        public string RoiType
        {
            get
            {
                // This is the type name with every "Parameter" removed, e.g.
                // DorderixCoverRoiParameter gives DorderixCoverRoi.
                return this.GetType().Name.Replace("Parameter", "");
            }
        }

        /// <summary>
        /// IRoi 接口定义 是否显示ROI
        /// </summary>
        [NonSerialized]
        public bool _TIsVisible = true;
        /// <summary>
        /// IRoi 接口定义 是否选中ROI
        /// </summary>
        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// 设置或获取roi是否显示，是否可见
        /// </summary>
        public bool TIsVisible
        {
            get => _TIsVisible;
            set
            {
                if (_TIsVisible != value)
                {
                    _TIsVisible = value;
                    NotifyPropertyChanged("TIsVisible");
                }
            }
        }

        /// <summary>
        /// 标签，四次转型时保留ROI的信息
        /// </summary>
        private object _Tag;
        /// <summary>
        /// 标签，四次转型时保留ROI的信息
        /// </summary>
        public object Tag
        {
            get => _Tag;
            set
            {
                _Tag = value;
                // This notifies on every assignment, even when the same object is assigned again.
                NotifyPropertyChanged("Tag");
            }
        }
        /// <summary>
        /// 是否强制显示为选中状态
        /// </summary>
        private bool _forceshow;
        /// <summary>
        ///  是否强制显示为选中状态
        /// </summary>
        public bool ForceShowSelected
        {
            get => _forceshow;
            set
            {
                // This notifies on every assignment, whether or not the value changed.
                _forceshow = value;
                NotifyPropertyChanged("ForceShowSelected");
            }
        }

        /// <summary>
        /// Label内容
        /// </summary>
        private string _Lable;
        /// <summary>
        /// Label内容
        /// </summary>
        [Display(Name = "标签")]
        public string Lable
        {
            get => _Lable;
            set
            {
                if (_Lable != value)
                {
                    _Lable = value;
                    NotifyPropertyChanged("Lable");
                }
            }
        }
        /// <summary>
        /// IRoi 接口定义 ROI数据被更新时的命令
        /// </summary>
        [NoNeedSave]
        System.Windows.Input.ICommand IROI.DataChangedCommand { get; set; }
        /// <summary>
        /// IRoiLabel 接口定义 ROI上显示的标签
        /// </summary>
        string IROILabel.Label
        {
            get => Lable;
            set => Lable = value;
        }
        /// <summary>
        /// The backing field _UIType is declared at the end of the class.
        /// </summary>
        public bool UIType
        {
            get => _UIType;
            set
            {
                if (_UIType != value)
                {
                    _UIType = value;
                    NotifyPropertyChanged("UIType");
                }
            }
        }

        bool IROIVisible.IsVisible
        {
            get => TIsVisible;
            set
            {
                // TIsVisible raises its own notification first. The extra IsVisible notification
                // then serves listeners bound to the interface's name.
                if (TIsVisible != value)
                {
                    TIsVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// UIType信号 
        /// true:value UI界面
        /// false:Attribute 属性界面
        /// </summary>
        [NonSerialized]
        public bool _UIType = false;
    }
}
