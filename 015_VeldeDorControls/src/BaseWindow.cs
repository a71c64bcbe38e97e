using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace VeldeDor.Controls
{
    /// <summary>
    /// The base of the gateway's windows and dialogs: a Loaded hook, switches for the minimise
    /// and maximise buttons, and change notification for properties the windows bind to.
    /// </summary>
    public class BaseWindow : Window, INotifyPropertyChanged
    {
        public static readonly DependencyProperty MinButtonVisibilityProperty =
            DependencyProperty.Register("MinButtonVisibility", typeof(Visibility), typeof(BaseWindow), new PropertyMetadata(Visibility.Visible, OnButtonVisibilityChanged));

        public static readonly DependencyProperty MaxButtonVisibilityProperty =
            DependencyProperty.Register("MaxButtonVisibility", typeof(Visibility), typeof(BaseWindow), new PropertyMetadata(Visibility.Visible, OnButtonVisibilityChanged));

        public BaseWindow()
        {
            Loaded += (sender, e) => OnLoaded();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Visibility MinButtonVisibility
        {
            get { return (Visibility)GetValue(MinButtonVisibilityProperty); }
            set { SetValue(MinButtonVisibilityProperty, value); }
        }

        public Visibility MaxButtonVisibility
        {
            get { return (Visibility)GetValue(MaxButtonVisibilityProperty); }
            set { SetValue(MaxButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// The system title bar shows maximise only beside minimise: hiding minimise hides both,
        /// hiding maximise keeps minimise.
        /// </summary>
        private static void OnButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseWindow window = (BaseWindow)d;
            if (window.MinButtonVisibility != Visibility.Visible)
                window.ResizeMode = ResizeMode.NoResize;
            else if (window.MaxButtonVisibility != Visibility.Visible)
                window.ResizeMode = ResizeMode.CanMinimize;
            else
                window.ResizeMode = ResizeMode.CanResize;
        }

        /// <summary>Runs when the window has been laid out and is about to show.</summary>
        protected virtual void OnLoaded()
        {
        }

        public new virtual void Show()
        {
            base.Show();
        }

        /// <summary>A double click on the title: maximises or restores while maximising is allowed.</summary>
        protected virtual void Header_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (MaxButtonVisibility != Visibility.Visible)
                return;
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            e.Handled = true;
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
