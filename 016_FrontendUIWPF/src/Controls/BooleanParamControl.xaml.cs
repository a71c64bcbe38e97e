/*
 * Binds a checkbox-like control to one boolean parameter and keeps both sides in step. The
 * parameter is reached in one of two ways: through an IParamItem taken from BindingDataContext, or
 * by splitting BindingPath into a module name and a parameter name and looking the module up in
 * VmSolution.Instance. Setting BindingPath detaches the old module, then assigns DataSource, whose
 * change callback runs UpdateSource to subscribe to ModuleParamChanged and read the current value.
 * Value changes, from a click or from code, go through CallBack to SetValue, which writes the
 * parameter back. SetValueCompleted and ModuleParamChanged push parameter changes into Value.
 */
using Apps.Interface;
using Apps.Log;
using Apps.XmlParser.ParamTab;
using System;
using System.Windows;
using System.Windows.Input;
using VMControls.Interface;
using VM.Core;
using Apps.XmlParser;
using Boolean = Apps.XmlParser.ParamTab.Boolean;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// 布尔型参数的绑定控件 -- CheckBox
    /// </summary>
    public partial class BooleanParamControl : BaseControl
    {
        public const string CValueType = "bool";

        /// <summary>
        /// Parameter item taken from BindingDataContext. While it is set, SetValue writes through
        /// it instead of resolving BindingPath, and its SetValueCompleted event is subscribed to
        /// SetValue_Completed.
        /// </summary>
        private IParamItem _paramItem;
        /// <summary>
        /// Registered under the name DataSource, which the DataSource property wraps; any change
        /// runs OnDataSourceChanged.
        /// </summary>
        public static readonly DependencyProperty TextSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(BooleanParamControl), new PropertyMetadata(null, OnDataSourceChanged));
        /// <summary>
        /// Nullable, with a null default. CallBack ignores changes whose old value is null, so the
        /// first assignment after creation is not written back to the parameter.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(bool?), typeof(BooleanParamControl), new PropertyMetadata(null, CallBack));

        public BooleanParamControl()
        {
            InitializeComponent();
            this.ValueType = CValueType;
        }

        protected override void PreInit()
        {
            base.PreInit();
            // Replaces the filter list set by the base with these four property names.
            this._propertyFilters = new string[] { "Margin", "Size", "BindingPath", "FitSize" };
        }

        protected override void OnDataContextChanged()
        {
            base.OnDataContextChanged();

            // Unsubscribe from the previous item first, so it stops pushing values into this
            // control once the context changes.
            if (this._paramItem != null)
            {
                this._paramItem.SetValueCompleted -= SetValue_Completed;
            }

            if (this.BindingDataContext == null)
            {
                this._paramItem = null;
                // If this actually changes Value, CallBack's SetValue finds _paramItem already
                // null and falls back to the BindingPath lookup.
                this.Value = false;
                return;
            }

            _paramItem = this.BindingDataContext.Value as IParamItem;

            if (_paramItem == null)
            {
                return;
            }

            _paramItem.GetParamUnit();
            // bool.Parse accepts only True or False, in any case, and throws on other text. If
            // Value already held the opposite value, CallBack passes the parsed value back through
            // SetValue.
            this.Value = bool.Parse(_paramItem.Value);
            _paramItem.SetValueCompleted += SetValue_Completed;
        }

        /// <summary>
        /// Runs after the parameter item finishes a value set: it refreshes the item and mirrors
        /// its value into Value.
        /// </summary>
        private void SetValue_Completed(object sender, EventArgs e)
        {
            if (this._paramItem == null)
            {
                return;
            }
            this._paramItem.GetParamUnit();
            this.Value = bool.Parse(this._paramItem.Value);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        protected override void OnUnLoaded()
        {
            base.OnUnLoaded();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Toggles on release. A null Value stays null because ! on a bool? lifts null; a real
            // change is written to the parameter through CallBack.
            this.Value = !this.Value;
        }

        /// <summary>
        /// Writes a new check state to the parameter. With a _paramItem, it sets the item's string
        /// value, pushes it with SetParamUnit and raises CurValueA. Otherwise it finds the Boolean
        /// node named by the last BindingPath segment and calls SetParam only when the value
        /// differs. Exceptions are logged, not rethrown.
        /// </summary>
        private void SetValue(bool value)
        {
            try
            {
                if (this._paramItem != null)
                {
                    this._paramItem.Value = value.ToString();
                    this._paramItem.SetParamUnit();

                    // Dispatcher.Invoke runs the notification synchronously on the control's
                    // thread, so CurValueA listeners see the new value before SetValue returns.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this._paramItem.OnPropertyChanged("CurValueA");
                    }));
                    return;
                }

                if (string.IsNullOrWhiteSpace(this.BindingPath))
                    return;

                string[] strArray = this.BindingPath.Split(new[] { '.' });

                if (strArray == null || strArray.Length < 4)
                { return; }

                // The first Length-2 segments name the module and the last names the parameter.
                // For example, "A.B.C.D" gives module "A.B" and parameter "D", with "C" skipped.
                int num = strArray.Length - 2;
                string parentName = "";
                for (int i = 0; i < num; i++)
                {
                    parentName = parentName + strArray[i] + ".";
                }
                // Removes the trailing dot the loop leaves behind.
                parentName = parentName.TrimEnd(new[] { '.' });
                if (string.IsNullOrWhiteSpace(parentName))
                    return;

                var module = VmSolution.Instance?[parentName];
                if (module == null)
                { return; }

                string bindingName = strArray[strArray.Length - 1];

                if (string.IsNullOrWhiteSpace(bindingName)) return;

                IVmModule vmModule = module as IVmModule;

                // Uses the module's own param root only when Params is a ModuleParam; otherwise it
                // stops.
                AlgorithmTabRoot paramRoot = vmModule.Params as ModuleParam == null ? null : (vmModule.Params as ModuleParam).GetParamRoot();
                if (paramRoot == null)
                { return; }

                Boolean boolNode = paramRoot.FindBaseNodeByName(bindingName) as Boolean;

                if (boolNode == null)
                { return; }
                boolNode.GetParamUnit();

                // Writing only on a difference avoids a SetParam call when the node already holds
                // the value.
                if (boolNode.CurValueA != value)
                {
                    boolNode.Value = value.ToString();
                    boolNode.SetParam();
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }

        /// <summary>
        /// Reads the parameter named by BindingPath into Value and subscribes to the module's
        /// ModuleParamChanged event. OnDataSourceChanged calls this after storing the new source.
        /// </summary>
        private void UpdateSource()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(this.BindingPath))
                    return;

                string[] strArray = this.BindingPath.Split(new[] { '.' });

                if (strArray == null || strArray.Length < 4)
                { return; }

                int num = strArray.Length - 2;
                string parentName = "";
                for (int i = 0; i < num; i++)
                {
                    parentName = parentName + strArray[i] + ".";
                }
                parentName = parentName.TrimEnd(new[] { '.' });
                if (string.IsNullOrWhiteSpace(parentName))
                    return;

                var module = VmSolution.Instance?[parentName];
                if (module == null)
                { return; }

                IVmModule vmModule = module as IVmModule;
                if (vmModule == null)
                { return; }
                bool isReady = vmModule.IsReady;
                // Removing before adding keeps a single subscription when UpdateSource runs again
                // for the same module. The weak event manager does not let the module keep this
                // control alive.
                WeakEventManager<IVmModule, EventArgs>.RemoveHandler(vmModule, "ModuleParamChanged", ModuleParamCallBack);
                WeakEventManager<IVmModule, EventArgs>.AddHandler(vmModule, "ModuleParamChanged", ModuleParamCallBack);

                string bindingName = strArray[strArray.Length - 1];

                if (string.IsNullOrWhiteSpace(bindingName)) return;

                // Builds a new AlgorithmTabRoot from Params, rather than calling GetParamRoot as
                // SetValue and ModuleParamCallBack do.
                AlgorithmTabRoot paramRoot = new AlgorithmTabRoot(vmModule.Params);
                if (paramRoot == null)
                { return; }

                Boolean boolNode = paramRoot.FindBaseNodeByName(bindingName) as Boolean;

                if (boolNode == null)
                { return; }

                boolNode.GetParamUnit();
                // Assigning only on a difference avoids a redundant CallBack; a real change is
                // written back through SetValue.
                if (this.Value != boolNode.CurValueA)
                {
                    this.Value = boolNode.CurValueA;
                }
                    
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }

        /// <summary>
        /// Handles ModuleParamChanged from the bound module by copying the named node's CurValueA
        /// into Value. Exceptions are swallowed.
        /// </summary>
        private void ModuleParamCallBack(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(this.BindingPath))
                    return;

                string[] strArray = this.BindingPath.Split(new[] { '.' });

                if (strArray == null || strArray.Length < 4)
                { return; }

                int num = strArray.Length - 2;
                string parentName = "";
                for (int i = 0; i < num; i++)
                {
                    parentName = parentName + strArray[i] + ".";
                }
                parentName = parentName.TrimEnd(new[] { '.' });
                if (string.IsNullOrWhiteSpace(parentName))
                    return;

                var module = VmSolution.Instance?[parentName];
                if (module == null)
                { return; }

                IVmModule vmModule = module as IVmModule;
                if (vmModule == null)
                { return; }

                string bindingName = strArray[strArray.Length - 1];
                if (string.IsNullOrWhiteSpace(bindingName)) return;

                // A ValueEventArgs carries the name of the changed parameter, and only a match
                // with bindingName goes on. Any other EventArgs always causes a refresh.
                if (e is ValueEventArgs)
                {
                    var flag = (e as ValueEventArgs).Value as string;

                    if (string.IsNullOrWhiteSpace(flag) || bindingName != flag)
                    {
                        return;
                    }
                }

                AlgorithmTabRoot paramRoot = (vmModule.Params
                                as ModuleParam == null) ? null : (vmModule.Params
                                as ModuleParam).GetParamRoot();
                if (paramRoot == null)
                { return; }

                Boolean boolNode = paramRoot.FindBaseNodeByName(bindingName) as Boolean;

                if (boolNode == null)
                { return; }

                // Unlike UpdateSource, the node is read here without calling GetParamUnit first.
                if (this.Value != boolNode.CurValueA)
                {
                    this.Value = boolNode.CurValueA;
                }
                    
            }
            catch
            {

            }
        }


        /// <summary>
        /// Detaches from the module and the parameter item. The module is resolved from the current
        /// BindingPath, so this must run before the path changes.
        /// </summary>
        private void RemoveSource()
        {
            IVmModule vmModule = GetVmModule();
            if (vmModule == null)
            {
                return;
            }
            WeakEventManager<IVmModule, EventArgs>.RemoveHandler(vmModule, "ModuleParamChanged", ModuleParamCallBack);
            if (this._paramItem != null)
            {
                this._paramItem.SetValueCompleted -= SetValue_Completed;
            }
            this._paramItem = null;
        }

        /// <summary>
        /// Resolves the module with the same path split as SetValue. It returns null for paths
        /// under four segments, failed lookups and non-IVmModule results, and logs lookup
        /// exceptions.
        /// </summary>
        private IVmModule GetVmModule()
        {
            IVmModule iVmModule = null;
            
            if (string.IsNullOrWhiteSpace(this.BindingPath))
                return iVmModule;

            string[] strArray = this.BindingPath.Split(new[] { '.' });

            if (strArray == null || strArray.Length < 4)
            { return iVmModule; }

            int num = strArray.Length - 2;
            string parentName = "";
            for (int i = 0; i < num; i++)
            {
                parentName = parentName + strArray[i] + ".";
            }
            parentName = parentName.TrimEnd(new[] { '.' });
            if (string.IsNullOrWhiteSpace(parentName))
                return iVmModule;

            try
            {
                var module = VmSolution.Instance?[parentName];

                iVmModule = module as IVmModule;
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
            return iVmModule;
        }

        public object DataSource
        {
            get { return GetValue(TextSourceProperty); }
            // This resolves to DependencyObject.SetValue, not to the private SetValue(bool)
            // overload.
            set { SetValue(TextSourceProperty, value); }
        }

        /// <summary>
        /// The BindingPath setter detaches the old module before the path is replaced, because
        /// RemoveSource resolves the module from the current path.
        /// </summary>
        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A non-null old source is detached first. A new source stores its string form in
            // _bingdingPath, then reads and subscribes through UpdateSource.
            var control = (BooleanParamControl)d;
            object oldValue = e.OldValue;
            object newValue = e.NewValue;
            if (oldValue != null)
            {
                control.RemoveSource();
            }
            if (newValue != null)
            {
                control._bingdingPath = newValue.ToString();
                control.UpdateSource();
            }
            else
            {
                control._bingdingPath = null;
            }
        }

        public override string BindingPath
        {
            get
            {
                return base.BindingPath;
            }
            set
            {
                // Setting the same path does nothing. Otherwise the old module is detached under
                // the old path, the new path is stored, and the full path is looked up in the
                // solution as the DataSource.
                if (base.BindingPath != value)
                {
                    RemoveSource();
                    base.BindingPath = value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        this.DataSource = VmSolution.Instance?[value];
                    }
                    else
                    {
                        this.DataSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// Writes Value changes to the parameter. e.NewValue is cast to bool, so it must be
        /// non-null; changes from null and same-value sets are not written.
        /// </summary>
        private static void CallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            BooleanParamControl ctrlBool = sender as BooleanParamControl;

            if (ctrlBool == null)
            {
                return;
            }

            bool newValue = (bool)e.NewValue;
            bool? oldValue = (bool?)e.OldValue;

            if (oldValue != null && newValue != oldValue)
            {
                ctrlBool.SetValue(newValue);
            }
        }

        public bool? Value
        {
            get { return (bool?)GetValue(ValueProperty); }
            // Setting this runs CallBack, which writes the change back to the parameter.
            set { SetValue(ValueProperty, value); }
        }
    }
}
