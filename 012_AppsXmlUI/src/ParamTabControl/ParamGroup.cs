/*
 * A ListBox that shows a bindable collection of parameter nodes. Assigning a non-null Views
 * collection fires the change callback, which installs a template that creates one
 * ParamUserControl per item and makes the collection the ItemsSource, so later additions and
 * removals appear without further calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Apps.XmlUI.ParamTabControl
{
    /// <summary>
    /// 参数列表
    /// </summary>
    public partial class ParamGroup : ListBox
    {
        /// <summary>
        /// The default is null, so the callback first runs when a collection is assigned or bound.
        /// </summary>
        public static readonly DependencyProperty ViewsProperty =
           DependencyProperty.Register("Views", typeof(ObservableCollection<object>), typeof(ParamGroup), new PropertyMetadata(null, OnViewsPropertyChanged));

        /// <summary>
        /// XmlParamNode参数列表模板
        /// </summary>
        public ObservableCollection<object> Views
        {
            get { return (ObservableCollection<object>)GetValue(ViewsProperty); }
            set { SetValue(ViewsProperty, value); }
        }
       
        private static void OnViewsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ParamGroup paramGroup = d as ParamGroup;
                ObservableCollection<object> views = (ObservableCollection<object>)e.NewValue;
                // Clearing Views returns here, which leaves the previous template and ItemsSource
                // in place.
                if (views == null)
                {
                    return;
                }

                paramGroup.SetTemple(views);
            }
            catch (Exception ex)
            {
                // Errors from applying the template are shown in a message box instead of
                // propagating out of the property setter.
                VM.Controls.DorderixMessageBox.Show(ex.Message, VM.Controls.MessageButtons.OK, VM.Controls.MessageIcons.Error);
            }
        }

        /// <summary>
        /// Shows each node of views in its parameter view (ParamUserControl, by its DisplayType).
        /// </summary>
        public void SetTemple(ObservableCollection<object> views)
        {
            // The DataContext of each generated ParamUserControl is its node.
            ItemTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(ParamUserControl)) };
            ItemsSource = views;
        }
    }
}
