/*
 * A button whose Command is bound through DataName to a command on the DataContext of its nearest
 * BaseWindow ancestor.
 */
using VeldeDor.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;


namespace GateWay.XmlUI.ParamTabControl
{
    public class ButtonControl : Button
    {
        /// <summary>
        /// #Region 依赖项定义
        /// </summary>
        public string DataName
        {
            get { return (string)GetValue(DataNameProperty); }
            set { SetValue(DataNameProperty, value); }
        }
        public static readonly DependencyProperty DataNameProperty =
            DependencyProperty.Register("DataName", typeof(string), typeof(ButtonControl), new UIPropertyMetadata(null, OnDataNamePropertyChanged));
        private static void OnDataNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ButtonControl btn = d as ButtonControl;
            Binding binding = new Binding();
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(BaseWindow), 1);
            // The path "DataContext." + DataName is resolved on the first BaseWindow found up the
            // tree, so the button has no command until it sits inside such a window.
            binding.Path = new PropertyPath("DataContext."+e.NewValue.ToString());
            btn.SetBinding(ButtonControl.CommandProperty, binding);
        }
    }
}
