/*
 * Defines a designer-editable control that opens a modeless SubWindowDialog when it is clicked. In
 * design mode it takes a default name from its parent RootControl, refuses names that a sibling
 * already uses, writes its values back into the XAML, and can delete itself through the parent's
 * design surface. At run time, a left-button press followed by a single-click release shows the
 * dialog. If SubWindowPassword is set, a PasswordCheckWindow must succeed first. The three
 * *DataSource properties pass bound values on as strings to Document, Text and SubWindowPassword.
 * The _dialog field is shared with SubWindowDialog, which sets it back to null when it closes.
 */
using FrontendUI.WPF.Controls.Design;
using FrontendUI.WPF.Editors;
using PasswordWindowUI;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Input;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// SubWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SubWindow : BaseControl
    {
        /// <summary>
        /// Holds a DelegateCommand wrapping RemoveControl, which the constructor assigns.
        /// </summary>
        public static readonly DependencyProperty RemoveCommandProperty =
            DependencyProperty.Register("RemoveCommand", typeof(ICommand), typeof(SubWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowIconProperty =
            DependencyProperty.Register("ShowIcon", typeof(bool), typeof(SubWindow), new PropertyMetadata(false));

        /// <summary>
        /// The dialog currently open for this control; while it is non-null, clicks reuse it
        /// instead of creating another, and SubWindowDialog.OnClosed sets it back to null.
        /// </summary>
        public SubWindowDialog _dialog;
        /// <summary>
        /// Set to true by a left-button press and cleared on release, so OnClick runs only when a
        /// release follows a press on this same control.
        /// </summary>
        public static readonly DependencyProperty PressedProperty =
            DependencyProperty.Register("Pressed", typeof(bool), typeof(SubWindow), new PropertyMetadata(false));

        /// <summary>
        /// Holds the text that SubWindowDialog passes through Base64StringToString and parses as
        /// XAML; a null or empty value makes the dialog load the default sub-window buffer instead.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(string), typeof(SubWindow), new PropertyMetadata(null));

        /// <summary>
        /// Registered under the name "DocumentDataSource"; its change callback copies the value
        /// into Document as a string.
        /// </summary>
        public static readonly DependencyProperty DocumentSourceProperty =
            DependencyProperty.Register("DocumentDataSource", typeof(object), typeof(SubWindow),
                new PropertyMetadata(null, OnDocumentDataSourceChanged));

        public static readonly DependencyProperty TextSourceProperty =
            DependencyProperty.Register("TextDataSource", typeof(object), typeof(SubWindow),
                new PropertyMetadata(null, OnTextDataSourceChanged));


        public static readonly DependencyProperty SubWindowPasswordSourceProperty =
            DependencyProperty.Register("SubWindowPasswordSource", typeof(object), typeof(SubWindow),
                new PropertyMetadata(null, OnSubWindowPasswordSourceChanged));


        /// <summary>
        /// A plain field rather than a dependency property; the Depth setter raises the change
        /// notification through OnPropertyChanged.
        /// </summary>
        private int _depth;
        private string _text;

        private string _subWindowPassword;

        public SubWindow()
        {
            InitializeComponent();
            ValueType = ReadOnly;
            RemoveCommand = new Mvvm.Commands.DelegateCommand(RemoveControl);
        }

        public ICommand RemoveCommand
        {
            get { return (ICommand)GetValue(RemoveCommandProperty); }
            set { SetValue(RemoveCommandProperty, value); }
        }

        /// <summary>
        /// Works only in design mode, and only while the frontend window exists and is not busy;
        /// every lookup that returns null ends the method silently.
        /// </summary>
        public void RemoveControl()
        {
            if (!IsDesignMode)
                return;
            if (FrontendWindowInstanceHelper.GetFrontendWindow() == null ||
                FrontendWindowInstanceHelper.GetFrontendWindow().IsBusy)
                return;

            FrontTabItem item = FrontendWindowInstanceHelper.GetFrontendWindow().GetTabControl().GetItem(this);
            if (item == null)
            {
                return;
            }
            FrontTabItem parentItem = item.GetParentItem();
            if (parentItem == null)
            {
                return;
            }
            if (parentItem.DesignSurface == null)
                return;
            // The method first navigates to the parent tab and then selects only this control's
            // design item on that tab's surface, so Delete removes just this control; any
            // exception is logged and not rethrown.
            FrontendWindowInstanceHelper.GetFrontendWindow().GetTabControl().Navigate(parentItem.DesignItem);
            try
            {
                parentItem.DesignSurface.DesignContext.Services.Selection.SetSelectedComponents(
                    new System.Collections.Generic.List<ICSharpCode.WpfDesign.DesignItem>() { item.DesignItem });
                parentItem.DesignSurface.Delete();
            }
            catch (NullReferenceException nl)
            {
                Apps.Log.LogHelper.frontedLog.Error(nl);
            }
            catch (Exception ex2)
            {
                Apps.Log.LogHelper.frontedLog.Error(ex2);
            }
        }

        /// <summary>
        /// In design mode, a control that loads with an empty Text takes a generated name from its
        /// RootControl parent; if the parent is not a RootControl, Text stays empty.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (!IsDesignMode)
                return;
            if (string.IsNullOrEmpty(Text))
            {
                if (GetParent != null)
                {
                    Text = GetParent.GenrateSubWindowName();
                }
            }
        }

        public bool ShowIcon
        {
            get { return (bool)GetValue(ShowIconProperty); }
            set { SetValue(ShowIconProperty, value); }
        }


        public int Depth
        {
            get { return _depth; }
            set
            {
                _depth = value;
                OnPropertyChanged("Depth");
            }
        }
        public bool Pressed
        {
            get { return (bool)GetValue(PressedProperty); }
            set { SetValue(PressedProperty, value); }
        }


        /// <summary>
        /// The setter ignores an unchanged value; in design mode it also writes the new value into
        /// the XAML element's attribute, and if XamlObject is null it still updates the property
        /// but skips the write.
        /// </summary>
        [Editor(typeof(SubWindowPasswordEditor), typeof(string))]
        public string SubWindowPassword
        {
            get
            {
                return _subWindowPassword;
            }
            set
            {
                if (_subWindowPassword != value)
                {
                    _subWindowPassword = value;

                    OnPropertyChanged("SubWindowPassword");
                    if (IsDesignMode)
                    {
                        if (XamlObject == null)
                        {
                            return;
                        }
                        XamlObject.XmlElement.SetAttribute("SubWindowPassword", string.Empty, value);
                    }
                }
            }
        }

        [Editor(typeof(SubWindowBindingPathEditor), typeof(string))]
        [TypeConverter(typeof(Convert.BinaryConvert))]
        public string Document
        {
            get { return (string)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        /// <summary>
        /// Null when the direct Parent is not a RootControl, and then default naming and the
        /// duplicate-name check are both skipped.
        /// </summary>
        private RootControl GetParent
        {
            get { return Parent as RootControl; }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value)
                    return;

                // Duplicate names are rejected only in design mode under a RootControl parent: the
                // code raises a validation event for "Text", shows a warning box and keeps the old
                // value, so neither the notification nor the XAML write happens.
                if (IsDesignMode)
                {
                    RootControl parentControl = GetParent;
                    if (parentControl != null)
                    {
                        if (parentControl.ExistSubWindow(value))
                        {
                            ICSharpCode.WpfDesign.XamlDom.XamlPropertyValidationFunc.OnPropertyTransValidate( new object(), new ICSharpCode.WpfDesign.XamlDom.PropertyTransValidateEventArgs("Text" ));
                            VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_PmNameExited", VM.Controls.MessageIcons.Warning, true);
                            return;
                        }
                    }
                }

                _text = value;
                OnPropertyChanged("Text");
                // Runs only for accepted values, keeping the XAML attribute in step with _text.
                SetValueToXaml("Text", _text);
            }
        }
        public object DocumentDataSource
        {
            get { return GetValue(DocumentSourceProperty); }
            set
            {
                SetValue(DocumentSourceProperty, value);
            }
        }

        /// <summary>
        /// Converts the bound value with ToString into Document, and a null value clears Document;
        /// oldValue is read but not used.
        /// </summary>
        static void OnDocumentDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var subWindow = (SubWindow)d;
            var oldValue = e.OldValue;
            var newValue = e.NewValue;
            if (newValue != null)
            {
                subWindow.Document = newValue.ToString();
            }
            else
            {
                subWindow.Document = null;
            }
        }


        public object TextDataSource
        {
            get { return GetValue(TextSourceProperty); }
            set
            {
                SetValue(TextSourceProperty, value);
            }
        }

        /// <summary>
        /// Goes through the Text setter, so in design mode a bound name that a sibling already uses
        /// is rejected and Text keeps its previous value.
        /// </summary>
        static void OnTextDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var subWindow = (SubWindow)d;
            var oldValue = e.OldValue;
            var newValue = e.NewValue;
            if (newValue != null)
            {
                subWindow.Text = newValue.ToString();
            }
            else
            {
                subWindow.Text = null;
            }
        }


        public object SubWindowPasswordSource
        {
            get { return GetValue(SubWindowPasswordSourceProperty); }
            set
            {
                SetValue(SubWindowPasswordSourceProperty, value);
            }
        }

        /// <summary>
        /// Goes through the SubWindowPassword setter, so a bound value is also written into the
        /// XAML attribute in design mode.
        /// </summary>
        static void OnSubWindowPasswordSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var subWindow = (SubWindow)d;
            var oldValue = e.OldValue;
            var newValue = e.NewValue;
            if (newValue != null)
            {
                subWindow.SubWindowPassword = newValue.ToString();
            }
            else
            {
                subWindow.SubWindowPassword = null;
            }
        }

        #region Method

        public override string ToString()
        {
            // Returns null while no name has been assigned.
            return Text;
        }

        #endregion

        #region Protected Method

        protected override void PreInit()
        {
            base.PreInit();
            // Assigned after base.PreInit, so this list replaces any filter list the base class
            // set.
            _propertyFilters = new string[] {
                "Margin", "Font", "CornerRadius", "BorderBrush","Background","Text",
                "Foreground", "Size", "FitSize", "Document", "ShowIcon" , "SubWindowPassword"
            };
        }

        /// <summary>
        /// A password that is not blank opens a modal PasswordCheckWindow, and the method goes on
        /// only if IsPasswordOK is true; a blank password goes straight on. An existing dialog is
        /// restored from minimized and activated; otherwise a new one is created with this control
        /// as its DataContext, which SubWindowDialog.OnApplyTemplate reads to build its content.
        /// </summary>
        protected virtual void OnClick()
        {
            if (!string.IsNullOrWhiteSpace(SubWindowPassword))
            {
                var passwordCheckWindow = new PasswordCheckWindow();
                passwordCheckWindow.OriginalPassword = SubWindowPassword;
                passwordCheckWindow.ShowDialog();
                if (passwordCheckWindow.IsPasswordOK)
                {
                    if (_dialog != null)
                    {
                        if (_dialog.WindowState == WindowState.Minimized)
                        {
                            _dialog.WindowState = WindowState.Normal;
                        }
                        _dialog.Activate();
                    }
                    else
                    {
                        _dialog = new SubWindowDialog();
                        _dialog.DataContext = this;
                        // Lets the modeless WPF window receive keyboard input when it runs
                        // alongside a Windows Forms message loop.
                        ElementHost.EnableModelessKeyboardInterop(_dialog);
                        if (FrontendWindowInstanceHelper.GetFrontendWindow() != null)
                        {
                            _dialog.Owner = FrontendWindowInstanceHelper.GetFrontendWindow();
                        }
                        else
                        {
                            try
                            {
                                // The comparison with _dialog keeps the dialog from being set as
                                // its own owner; any failure is logged, and the dialog is still
                                // shown, without an owner.
                                if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow != _dialog)
                                    _dialog.Owner = Application.Current.MainWindow;
                            }
                            catch (Exception ex)
                            {
                                Apps.Log.LogHelper.frontedLog.Error(ex);
                            }
                        }
                        _dialog.ShowInTaskbar = true;
                        // Show, unlike ShowDialog, returns at once, so the dialog stays open while
                        // the main window remains usable.
                        _dialog.Show();
                    }
                }
            }
            else
            {
                if (_dialog != null)
                {
                    if (_dialog.WindowState == WindowState.Minimized)
                    {
                        _dialog.WindowState = WindowState.Normal;
                    }
                    _dialog.Activate();
                }
                else
                {
                    _dialog = new SubWindowDialog();
                    _dialog.DataContext = this;
                    ElementHost.EnableModelessKeyboardInterop(_dialog);
                    if (FrontendWindowInstanceHelper.GetFrontendWindow() != null)
                    {
                        _dialog.Owner = FrontendWindowInstanceHelper.GetFrontendWindow();
                    }
                    else
                    {
                        try
                        {
                            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow != _dialog)
                                _dialog.Owner = Application.Current.MainWindow;
                        }
                        catch (Exception ex)
                        {
                            Apps.Log.LogHelper.frontedLog.Error(ex);
                        }
                    }
                    _dialog.ShowInTaskbar = true;
                    _dialog.Show();
                }
            }
        }

        /// <summary>
        /// Only a release that follows a press on this control acts; Pressed is cleared on each
        /// such release, and a release reporting ClickCount 2 (the second click of a double-click)
        /// does not open the dialog again.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (Pressed)
            {
                Pressed = false;
                if (e.ClickCount == 1)
                    OnClick();
            }
        }

        /// <summary>
        /// Only the left button sets Pressed, so a right-button press followed by a release never
        /// calls OnClick.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.ChangedButton == MouseButton.Left)
                Pressed = true;
        }

        #endregion

    }
}
