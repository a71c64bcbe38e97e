/*
 * User control whose layout switches on the IsShowImage dependency property. When it turns true,
 * the first column of myGrid becomes a fixed 400 pixels and the second takes the rest. When it
 * turns false, the first column shrinks to 1 pixel and the second collapses. ItemsSource is a
 * plain bindable object with no change handling. The width switch runs only on value changes, so
 * the grid starts from its XAML widths.
 */
using Apps.Localization;
using VeldeDor.Controls;
using Apps.Log;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GateWayFramework
{
    /// <summary>
    /// ComTypeParamsControl.xaml 的交互逻辑
    /// </summary>
    public partial class ComTypeParamsControl : UserControl
    {
        #region  属性设置

        /// <summary>
        /// Stores whatever is bound; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(ComTypeParamsControl), new PropertyMetadata(null)
        );
        public object ItemsSource
        {
            get { return this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }
        

        /// <summary>
        /// Defaults to false, and the callback fires only when the value changes.
        /// </summary>
        public static readonly DependencyProperty IsShowImageProperty = DependencyProperty.Register(
            "IsShowImage", typeof(bool), typeof(ComTypeParamsControl), new PropertyMetadata(false, IsShowImageChanged)
        );

        public bool IsShowImage
        {
            get { return (bool)this.GetValue(IsShowImageProperty); }
            set { this.SetValue(IsShowImageProperty, value); }
        }

        /// <summary>
        /// The property is registered on this type, so d is an instance of it or a subclass.
        /// </summary>
        private static void IsShowImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ComTypeParamsControl).OnIsShowImageChanged();
        }

        private void OnIsShowImageChanged()
        {
            // myGrid must define at least two columns; the indexers below assume that.
            if (IsShowImage)
            {
                myGrid.ColumnDefinitions[0].Width = new GridLength(400, GridUnitType.Pixel);
                myGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                // A 1-pixel first column and a zero-star second column hide the second column
                // entirely.
                myGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Pixel);
                myGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
            }

        }
        #endregion

        public static bool IsAlive = false;
        public ComTypeParamsControl()
        {
            InitializeComponent();
        }
    }
}
