/*
 * Property-grid editor for DataSourceEditorType values with two buttons. One opens a
 * BindingPathCollectionTreeView dialog, filtered by the type of control that owns the edited
 * property, and writes the chosen binding path string to that property. The other button clears
 * the property. Both handlers read the PropertyNode from DataContext and act on its FirstProperty.
 */
using FrontendUI.WPF.Controls;
using ICSharpCode.WpfDesign.PropertyGrid;
using System.CodeDom.Compiler;
using System.Windows;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// Interaction logic for BindingPathCollectionEditor.xaml
    /// </summary>
    [TypeEditor(typeof(DataSourceEditorType))]
    public partial class BindingPathCollectionEditor : System.Windows.Controls.UserControl
    {
        public BindingPathCollectionEditor():base()
        {
            InitializeComponent();
        }

        #region UI特殊初始化方式，不重绘 此编辑器会导致子关联属性重刷不到关联值，故自定义如此
        /// <summary>
        /// _contentLoaded is the flag the generated InitializeComponent checks first. Once it is
        /// true, that call returns without loading the XAML again, so an editor already built by
        /// the constructor keeps its existing visuals.
        /// </summary>
        public void SpecialInitializeComponent()
        {
            if (!_contentLoaded)
            {
                _contentLoaded = true;
            }
            // 初始化编辑器样式
            InitializeComponent();
        }
        #endregion

        #region Events
        /// <summary>
        /// 设置该属性绑定的数据值
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The property grid supplies the PropertyNode as DataContext. If there is no node, or
            // no design item behind its first property, there is no component to inspect and the
            // click does nothing.
            var propertyNode = this.DataContext as PropertyNode;
            if (propertyNode == null || propertyNode.FirstProperty == null || propertyNode.FirstProperty.DesignItem == null) 
            {
                return;
            }
   
            // Defaults for a component that matches none of the checks below: an empty value type,
            // filtering on, only properties that contain structures, and only writable ones. Each
            // branch overrides just the flags it needs.
            string valueType = string.Empty;
            bool isFiltered = true;
            bool isOnlyShowStructContainProperty = true;
            bool isOnlyShowWritableProperty = true;
            bool isSelectNumbericValueTypeProperty = false;
            bool isLabel2 = false;

            // The checks form one chain where the first match wins. Because is/as also match
            // derived types, a control that derives from one listed earlier takes that earlier
            // branch.
            if (propertyNode.FirstProperty.DesignItem.Component is ImageControl)
            {
                valueType = ImageControl.CValueType;
                isOnlyShowStructContainProperty = false;
                isOnlyShowWritableProperty = false;
                isSelectNumbericValueTypeProperty = false;
            }
            else
            {
                #region 显示数值类型数据元素

                // CommandButton, Label, NumbericParamControl and ConditionalLightControl take
                // their value type from the instance; the other controls use a static CValueType.
                CommandButton cmband = propertyNode.FirstProperty.DesignItem.Component as CommandButton;
                if (cmband != null)
                {
                    valueType = cmband.ValueType;
                }
                else
                {
                    Label lb = propertyNode.FirstProperty.DesignItem.Component as Label;
                    if (lb != null)
                    {
                        // A Label also lists read-only properties and selects numeric-type
                        // properties. It is the only case that sets isLabel2.
                        valueType = lb.ValueType;
                        isOnlyShowWritableProperty = false;
                        isSelectNumbericValueTypeProperty = true;
                        isLabel2 = true;
                    }
                    else
                    {
                        NumbericParamControl npc = propertyNode.FirstProperty.DesignItem.Component as NumbericParamControl;
                        if (npc != null)
                        {
                            valueType = npc.ValueType;
                            isOnlyShowStructContainProperty = false;
                            isSelectNumbericValueTypeProperty = true;
                        }
                        else
                        {
                            if (propertyNode.FirstProperty.DesignItem.Component is StringParamControl)
                            {
                                valueType = StringParamControl.CValueType;
                                isOnlyShowStructContainProperty = false;
                                isSelectNumbericValueTypeProperty = true;
                            }
                            else if (propertyNode.FirstProperty.DesignItem.Component is BooleanParamControl)
                            {
                                valueType = BooleanParamControl.CValueType;
                                isOnlyShowStructContainProperty = false;
                            }
                            else if (propertyNode.FirstProperty.DesignItem.Component is OKNGControl)
                            {
                                valueType = OKNGControl.CValueType;
                                isOnlyShowWritableProperty = false;
                            }
                            else if (propertyNode.FirstProperty.DesignItem.Component is CalculatorParamControl)
                            {
                                valueType = CalculatorParamControl.CValueType;
                                isOnlyShowStructContainProperty = false;
                                isOnlyShowWritableProperty = false;
                            }
                            else if (propertyNode.FirstProperty.DesignItem.Component is SignalStatusLightControl)
                            {
                                valueType = SignalStatusLightControl.CValueType;
                                isOnlyShowStructContainProperty = false;
                                isOnlyShowWritableProperty = false;
                            }
                            else
                            {
                                ConditionalLightControl cl = propertyNode.FirstProperty.DesignItem.Component as ConditionalLightControl;
                                if (cl != null)
                                {
                                    valueType = cl.ValueType;
                                    // Re-asserts the default true, so for this control only
                                    // numeric selection changes.
                                    isOnlyShowStructContainProperty = true;
                                    isSelectNumbericValueTypeProperty = true;
                                }
                            }
                        }
                    }
                }
                #endregion
            }

            BindingPathCollectionTreeView bindingPathCollectionTreeView = new BindingPathCollectionTreeView(
                valueType,
                isFiltered,
                isOnlyShowStructContainProperty,
                isOnlyShowWritableProperty,
                isSelectNumbericValueTypeProperty,
                isLabel2);
            // ShowDialog blocks until the dialog closes. A null result counts as true, so only an
            // explicit false cancels.
            bool? result = bindingPathCollectionTreeView.ShowDialog();
            if (result ?? true)
            {
                string sv = bindingPathCollectionTreeView.SelectedItem.BindingPathString;
                // A path ending in a dot, e.g. "Module1.Out.", is not written, and the property
                // keeps its old value.
                if (sv.EndsWith("."))
                {
                    return;
                }

                propertyNode.FirstProperty.SetValue(sv);
            }
        }

        /// <summary>
        /// Clear editor value
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var propertyNode = this.DataContext as PropertyNode;
            if (propertyNode == null)
            {
                return;
            }
            // Nothing is written when both the stored value and the value on the instance are
            // already null, so clearing an empty property issues no SetValue.
            if (propertyNode.FirstProperty.Value == null && propertyNode.FirstProperty.ValueOnInstanceOrView == null)
            {
                return;
            }
            propertyNode.FirstProperty.SetValue(null);
        }
        #endregion
    }
}
