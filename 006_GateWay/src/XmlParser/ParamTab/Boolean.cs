/*
 * A boolean parameter item shown as a checkbox. CurValue holds the state, and Value exposes it as
 * the lowercase string "true" or "false". The change command writes through SetParamUnit only when
 * Value differs from OldValue, then raises OnValueChanged with the new bool and the parent node.
 * GetParamValue reads the bool back through Operation by Name.
 */
using Apps.BaseData;
using Dorderix.Xml;
using GateWay.Data;
using VeldeDor.Controls;
using Mvvm.Commands;
using System;
using System.Windows.Input;
using Mvvm;
using System.Windows;

namespace GateWay.XmlParser.ParamTab
{
    public class Boolean: NameValueItem
    {
        #region 事件
        public delegate void ValueChangedHandler(bool value, BaseNode node);
        public event ValueChangedHandler OnValueChanged;
        #endregion

        #region Cmd
        private DelegateCommand _ValueChangedCommand = null;

        public ICommand ValueChangedCommand =>
            _ValueChangedCommand ?? (_ValueChangedCommand = new DelegateCommand(ValueChangedCmdExecute)); 
        private void ValueChangedCmdExecute()
        {
            // Only a change since the last accepted write is sent.
            if(OldValue != Value)
            {
                // A negative result stops here: OldValue is kept and no event is raised, so the
                // next change retries the write.
                if (SetParamUnit() < 0)
                {
                    return;
                }
                else
                {
                    OnValueChanged?.Invoke(CurValueA, GetParentNode() as BaseNode);
                    OldValue = Value;
                }
            }
        }
        
        //激活值改变
        public void SetParam()
        {
            // SetParam records OldValue only when the result is exactly 0, while the command
            // accepts any non-negative result.
            int ret = SetParamUnit();
            if (ret == 0)
                OldValue = Value;
        }
        #endregion

        #region 属性
        //参数区参数边界
        public Thickness Margin = new Thickness(0);
        public Thickness MarginA
        {
            get=> Margin;
            set
            {
                Margin = value;
                OnPropertyChanged("MarginA");
            }
        }
        /// <summary>
        /// GetParamValue writes this field directly, so a value read back raises no change
        /// notification.
        /// </summary>
        public bool CurValue = false;//当前值
        public bool CurValueA
        {
            get => CurValue;

            set
            {
                if(CurValue != value)
                {
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
        }
        
        public bool DefaultValue;//默认值
        public bool DefaultValueA
        {
            get => DefaultValue;

            set
            {
                DefaultValue=value;
                OnPropertyChanged("DefaultValueA");
            }
        }

        //string类型的值，需要将bool转为string
        #region override
        public override string Value
        {
            /*
             * 说明：
             *        1,布尔值的编辑控件为CheckBox，
             *        2,CheckBox的IsChecked属性值为Nullable<Boolean>类型的，所以这里需要使用可控类型的类型
             *        3,setter读取的值类型为string类型
             */
            get =>CurValueA.ToString().ToLower();

            // Null or empty text gives false. Any other text goes through bool.Parse, which
            // accepts "true" or "false" in any case and throws on anything else.
            set => CurValueA = (!string.IsNullOrEmpty(value) && bool.Parse(value));
        }


        #endregion

        #endregion

        #region 重载
        //获取参数值
        public override void GetParamValue()
        {
            MyItemState = ItemState.Normal;
            try
            {
               // A property value that is not a bool makes the cast throw, and the catch turns
               // that into the Error state.
               CurValue = (bool)Operation.GetPropertyValueByName(Name);      
            }
            catch (Exception e)
            {
                MyItemState = ItemState.Error;
                OnGetValueCompleted(false);
                var lang = Apps.Localization.AppLocalizationService.GetLang("Lang_ParamGet");
                // The failure is always reported through OnGetValueCompleted(false). The message
                // box appears only when IsGetShowError is set.
                if (IsGetShowError)
                {
                    DorderixMessageBox.Show(lang + e.Message, MessageIcons.Warning);
                }
            }
        }
        #endregion
    }

  }
