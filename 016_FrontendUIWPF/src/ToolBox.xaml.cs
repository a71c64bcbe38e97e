/*
 * Builds the designer's toolbox list and keeps every registered designer tool service in step with
 * the selected entry. Entries are read from an XML config, matched by full assembly name against
 * the assemblies loaded in the current domain, and given their Type. Entries whose assembly or
 * type cannot be found are removed before Collection is published. Setting CurrentTool gives each
 * registered IToolService a CreateComponentTool for the selected type, or puts it back on its
 * PointerTool when the selection is cleared by right-click or when a SubWindow cannot be placed.
 * Services register through InitToolBox and leave through RemoveToolService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Reflection;
using ICSharpCode.WpfDesign;
using ICSharpCode.WpfDesign.Designer.Services;
using GateWay.Localization;
using VM.Utility;
using Apps.UIHelper.Extern;

namespace FrontendUI.WPF
{
    public partial class ToolBox : UserControl, INotifyPropertyChanged
    {
        #region 变量定义
        /// <summary>
        /// Every tool service registered through InitToolBox; each one is updated when the
        /// selection changes.
        /// </summary>
        private List<IToolService> _toolServices = new List<IToolService>();
        /// <summary>
        /// A snapshot of the domain's assemblies taken on the first lookup; assemblies loaded after
        /// that are not searched.
        /// </summary>
        private System.Reflection.Assembly[] _assemblies;
        private ToolBoxItemInfo _currentTool;//当前鼠标选中的工具
        private ObservableCollection<ToolBoxItemInfo> _collection;
        /// <summary>
        /// Set after a successful config read; when deserialization returns null it stays false, so
        /// the next call reads the config again.
        /// </summary>
        private bool _isInit;
        #endregion

        #region 构造

        public ToolBox()
        {
            InitializeComponent();

            // Outside the designer, the config is parsed on a thread-pool thread, so Collection is
            // assigned and PropertyChanged is raised off the UI thread.
            if (!this.IsInDesignMode())
            {
                //task里调用初始化和barmanagecontrol本身的task一样，可以减少一个task的创建消耗
                Task.Run(() => { InitToolBox(); });
            }

        }

        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// PropertyChanged is raised only when a different collection instance is assigned.
        /// </summary>
        public ObservableCollection<ToolBoxItemInfo> Collection
        {
            get { return _collection; }
            set
            {
                if (_collection != value)
                {
                    _collection = value;
                    OnPropertyChange("Collection"); 
                }
            }
        }

        public ToolBoxItemInfo CurrentTool 
        {
            get { return _currentTool; }
            internal set 
            {
                // Choosing the entry that is already selected does nothing; otherwise the previous
                // entry is unmarked first.
                if (_currentTool == value) { return; }

                if (_currentTool != null) 
                {
                    _currentTool.IsSelected = false;
                }

                if (value != null)
                {
                    // A SubWindow can be created only when a current tab item exists and its Depth
                    // is 2 or less. Otherwise every service falls back to its pointer tool, the
                    // selection is cleared, and the requested entry is not marked selected.
                    if (value.Type == typeof(Controls.SubWindow))
                    {
                        var tabitem = FrontendWindowInstanceHelper.GetInstance().GetTabControl().CurTabItem;

                        if (tabitem == null || tabitem.Depth > 2)
                        {
                            foreach (var toolServices in _toolServices)
                            {
                                toolServices.CurrentTool = toolServices.PointerTool;
                            }
                            _currentTool = null;
                            OnPropertyChange("CurrentTool");
                            return;
                        }
                    }

                    value.IsSelected = true;

                    foreach (var toolService in _toolServices) 
                    {                        
                        // Each service gets its own CreateComponentTool for the chosen type.
                        toolService.CurrentTool = new CreateComponentTool(value.Type);
                    }

                }
                else 
                {
                    foreach (var toolService in _toolServices)
                    {
                        toolService.CurrentTool = toolService.PointerTool;
                    }
                }
                
                _currentTool = value;
                OnPropertyChange("CurrentTool");
            }
        }
       
        /// <summary>
        /// A right-click anywhere in the toolbox clears the selection, which puts the services back
        /// on their pointer tools.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);

            if (CurrentTool != null)
            {
                CurrentTool = null;
            }
        }

        private void OnPropertyChange(string propertyname) 
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        /// <summary>
        /// Raised by a registered tool service. A selected entry is unmarked and the field is
        /// cleared directly, bypassing the setter, so no PropertyChanged fires and the services are
        /// not reassigned here.
        /// </summary>
        private void CurrentToolChanged(object sender, EventArgs e)
        {
            if (CurrentTool != null && CurrentTool.IsSelected)
            {
                _currentTool.IsSelected = false;
                _currentTool = null;
            }
        }

        /// <summary>
        /// 初始化控件箱控件
        /// </summary>
        internal void InitToolBox(IToolService toolService = null)
        {
            if (!_isInit)
            {
                // The path is built from the application's current path; a null result ends the
                // call before any tool service is registered.
                List<ToolBoxItemInfo> items = SerializationHelper.DeSerialization<List<ToolBoxItemInfo>>(CurrentPathHelper.Instance.GetCurrentPath() + "myLibs\\FrontendUI.WPF\\Config\\toolboxcontrol2.xml");
                
                if (items == null)
                {
                    return;
                }

                List<string> invalids = new List<string>();

                foreach (ToolBoxItemInfo item in items)
                {
                    Assembly assembly = GetAssembly(item.Assembly);                                        

                    // Missing assembly names and missing type names are each recorded once;
                    // RemoveAll later drops every item whose assembly or type name appears in that
                    // list.
                    if (assembly == null)
                    { 
                        if(!invalids.Contains(item.Assembly))
                            invalids.Add(item.Assembly);

                        continue;
                    }
                    
                    // This Assembly.GetType overload returns null for an unknown name instead of
                    // throwing, which sends the item to the invalid list.
                    Type controltype=assembly.GetType(item.TypeName);

                    if (controltype == null)
                    {
                        if (!invalids.Contains(item.TypeName))
                            invalids.Add(item.TypeName);

                        continue;
                    }
                    item.Type = controltype;
                }

                items.RemoveAll(p => invalids.Contains(p.Assembly) || invalids.Contains(p.TypeName));
                Collection = new ObservableCollection<ToolBoxItemInfo>(items);
                this._isInit = true;
            }

            if (toolService == null)
            {
                return;
            }

            // Re-registering a known service detaches the handler first, so it stays attached
            // once.
            if (_toolServices.Contains(toolService))
            {
                toolService.CurrentToolChanged -= this.CurrentToolChanged;
            }
            else
            {
                _toolServices.Add(toolService);
            }

            toolService.CurrentToolChanged += this.CurrentToolChanged;
        }

        internal void RemoveToolService(IToolService toolService)
        {
            // Services that were never registered are ignored.
            if (!_toolServices.Contains(toolService)) 
            {
                return;
            }

            toolService.CurrentToolChanged -= this.CurrentToolChanged;
            _toolServices.Remove(toolService);
        }

        private Assembly GetAssembly(string name)
        {
            _assemblies = _assemblies ?? AppDomain.CurrentDomain.GetAssemblies();

            if (_assemblies != null)
            {
                // The comparison is an exact, case-sensitive match on the full assembly display
                // name, so the config value must match it character for character.
                return _assemblies.FirstOrDefault(p => p.FullName.Equals(name));
            }

            return null;
        }

        private void Btn_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (null == fe)
            {
                return;
            }

            // The clicked element's DataContext is the entry; a context that is not a
            // ToolBoxItemInfo yields null, and the setter then clears the selection.
            ToolBoxItemInfo toolBoxItem = fe.DataContext as ToolBoxItemInfo;
            CurrentTool = toolBoxItem;
        }

    }
    
}
