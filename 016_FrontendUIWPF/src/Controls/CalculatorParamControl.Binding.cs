/*
 * Keeps the control's Text in step with the parameter item held in the binding data context. When
 * the number box loses keyboard focus, it sends the edited value back to the module's calculator
 * command. OnDataContextChanged moves the completion handler from the old item to the new one, so
 * only the current item stays subscribed. Text_LostFocus takes the module path from BindingPath by
 * dropping its last dot-separated segment. It then sends that segment, passed through the two
 * helper calls, together with the box's value as a SetValueCommand to the module's CalculatorPro
 * node.
 */
using Apps.Interface;
using Apps.Log;
using VM.Core;
using VMControls.BaseInterface;
using VMControls.Interface;
using System;


namespace FrontendUI.WPF.Controls
{
    public partial class CalculatorParamControl
    {
        protected override void OnDataContextChanged()
        {
            base.OnDataContextChanged();

            // Unsubscribe before _paramItem is replaced, otherwise the previous item would keep
            // raising its completion event into this control.
            if (_paramItem != null)
            {
                _paramItem.SetValueCompleted -= SetValue_Completed;
            }

            if (BindingDataContext == null)
            {
                // Clearing both the item and the text leaves no stale value shown when the context
                // is removed.
                _paramItem = null;
                Text = string.Empty;
                return;
            }
            else
            {
                _paramItem = BindingDataContext.Value as IParamItem;
            }

            if (_paramItem == null)
            {
                return;
            }

            // The value is looked up by FilterName; string interpolation turns a null result into
            // an empty string.
            Text = $"{_paramItem.GetPropertyValueByName(BindingDataContext.FilterName)}";

            _paramItem.SetValueCompleted += SetValue_Completed;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void SetValue_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 文本框改变并失去焦点的时候，需要将该值设置到控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_LostFocus(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(BindingPath))
                {
                    return;
                }

                // Worked example: "modules.[2].params.cameraParams.calculator100" splits into 5
                // parts, so iCount is 4, modulePath becomes "modules.[2].params.cameraParams" and
                // "calculator100" names the parameter.
                var bindingsPath = BindingPath;
                //modules.[2].params.cameraParams.calculator100
                string[] arry = bindingsPath.Split('.');
                // Paths with fewer than three segments are ignored, so nothing is written.
                if (arry == null || arry.Length < 3)
                {
                    return;
                }
                int iCount = arry.Length - 1;
                string modulePath = "";
                for (int i = 0; i < iCount; i++)
                {
                    modulePath = modulePath + arry[i] + ".";
                }
                modulePath = modulePath.TrimEnd('.');
                if (string.IsNullOrWhiteSpace(modulePath))
                {
                    return;
                }

                var module = VmSolution.Instance?[modulePath];
                if (module == null)
                {
                    return;
                }

                this.Dispatcher.Invoke(() =>
                {
                    var tmp1 = ((module as IVmModule).Params as IUserStringData)[$@"{Frontend.Base.Utility.DataSourceHelper.Convert100SignValue(Frontend.Base.Utility.DataSourceHelper.RemoveExternParentheses(arry[arry.Length - 1]))}"];
                });

                var algorTab = new Apps.XmlParser.ParamTab.AlgorithmTabRoot((IParamsConfig)(module as VM.Core.VmModule).Params);

                var calculatorModel = algorTab.FindBaseNodeByName("CalculatorPro") as Apps.XmlParser.ParamTab.IBottomCommand;
                //执行参数设置命令
                string[] resultStr = { "SetValueCommand", $"{Frontend.Base.Utility.DataSourceHelper.Convert100SignValue(Frontend.Base.Utility.DataSourceHelper.RemoveExternParentheses(arry[arry.Length - 1]))}", NumbericTextBox.Value };
                // The null-conditional call means nothing is sent when the tab has no
                // CalculatorPro node implementing IBottomCommand.
                calculatorModel?.ExecuteFunction(resultStr);
            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown, since this runs from a focus event
                // handler.
                LogHelper.frontedLog.Error(ex);
            }
        }

    }
}
