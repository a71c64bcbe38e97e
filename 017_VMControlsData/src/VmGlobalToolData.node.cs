/*
 * Represents one entry of the global tool menu loaded from XML, carrying display flags, image
 * paths, group info and the name of a public method to run when clicked. A click invokes that
 * method by reflection; the built-in methods each raise FunctionExecuteEvent with a fixed key,
 * which VmGlobalToolData forwards to its listeners. Child items can instead be produced by the
 * method named in dynamicGetItemsMethodName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using Apps.Data;
using Apps.Log;
using Mvvm.Commands;
using GateWay.Localization;

namespace VMControls.Data
{
    public class GlobalToolDataItem : ItemData
    {
        /// <summary>
        /// Image paths are relative to the application folder; an imageEnablePath of Images\a.png
        /// becomes the current path followed by \Images\a.png.
        /// </summary>
        private string resourcePath = CurrentPathHelper.Instance.GetCurrentPath() + "\\";
        public event Action<string> FunctionExecuteEvent = null;
        public bool isDisplayInMenu = true;
        public bool isShowSeparator;
        public string imageEnablePath;
        public string imageDisablePath;
        public bool isShowExternal;
        public GroupItemInfo toolGroupItemInfo;
        public string dynamicGetItemsMethodName;
        
        public string methodName;

        public override IList Items
        {
            get
            {
                // With a method name set, that public parameterless method is invoked by
                // reflection on every read and its result replaces items; the getter returns null
                // if the method is missing, throws, or returns something other than a
                // List<ItemData>.
                if (string.IsNullOrEmpty(this.dynamicGetItemsMethodName))
                {
                    return this.items;
                }

                var type = this.GetType();
                try
                {
                    var mi = type.GetMethod(this.dynamicGetItemsMethodName);
                    this.items = mi.Invoke(this, null) as List<ItemData>;
                    return this.items;
                }
                catch (System.Exception exception)
                {
                    return null;
                }
            }
        }

        public bool IsDisplayInMenu
        {
            get { return this.isDisplayInMenu; }
            set
            {
                if (this.isDisplayInMenu != value)
                {
                    this.isDisplayInMenu = value;
                    this.OnPropertyChanged("IsDisplayInMenu");
                }
            }
        }

        public bool IsShowSeparator
        {
            get { return this.isShowSeparator; }
            set
            {
                if (this.isShowSeparator != value)
                {
                    this.isShowSeparator = value;
                    this.OnPropertyChanged("IsShowSeparator");
                }
            }
        }

        public string ImageEnablePath { get { return this.resourcePath + imageEnablePath; } }
        public string ImageDisablePath { get { return this.resourcePath + imageDisablePath; } }
        public bool IsShowExternal { get { return this.isShowExternal; } }

        public GroupItemInfo ToolGroupItemInfo { get { return this.toolGroupItemInfo; } }

        public string DynamicGetItemsMethodName { get { return this.dynamicGetItemsMethodName;} }

        public string MethodName
        {
            get { return this.methodName; }
        }

        public ICommand ItemClickCommand
        {
            get
            {
                return this.itemClickCommand ??
                       (this.itemClickCommand =
                           new DelegateCommand(this.ItemClickCommandExecute));
            }
        }
        DelegateCommand itemClickCommand = null;

        private void ItemClickCommandExecute()
        {
            // Clicks on a disabled item or one without a MethodName do nothing.
            if (this.IsEnabled)
            {
                if (this.MethodName != null)
                {
                    this.ExcuteMethodByName(MethodName);
                }
            }
        }

        protected void ExcuteMethodByName(string methodName)
        {
            var type = this.GetType();
            try
            {
                // GetMethod finds only public methods and throws if several overloads share the
                // name; a missing method, or any exception from the lookup or call, is silently
                // ignored.
                var mi = type.GetMethod(methodName);
                mi?.Invoke(this, null);
            }
            catch (System.Exception exception)
            {

            }
        }

        public void LoadXmlExtern(string path)
        {
            // defaultNameSpace is switched to VMControls.Data only for the duration of loadXml and
            // then set back to its previous value.
            var str = defaultNameSpace;
            defaultNameSpace = "VMControls.Data";

            this.loadXml(path, false);
            defaultNameSpace = str;
        }

        void ExecuteFcuntion(string funcName)
        {
            try
            {
                // Exceptions thrown by subscribers are logged with the function name instead of
                // reaching the click handler.
                this.FunctionExecuteEvent?.Invoke(funcName);
            }
            catch (Exception ex)
            {
                LogHelper.Error("function " + funcName + " execute error:" + ex.ToString());
            }
        }

        public void CommSet()
        {
            // Each of these is a target for ExcuteMethodByName; it only raises
            // FunctionExecuteEvent with its fixed key, leaving the actual work to the subscriber.
            this.ExecuteFcuntion("GlobalCommSet");
        }

        public void LightSet()
        {
            this.ExecuteFcuntion("GlobalLightSet");
        }

        public void CameraSet()
        {
            this.ExecuteFcuntion("GlobalCameraSet");
        }

        public void GlobalVariable()
        {
            this.ExecuteFcuntion("GlobalVariableSet");
        }

        public void GlobalScript()
        {
            this.ExecuteFcuntion("GlobalScriptSet");
        }

        public void GlobalTrigger()
        {
            this.ExecuteFcuntion("GlobalTriggerSet");
        }

        public void SaveSolution() { this.ExecuteFcuntion("SaveSolution"); }
        public void SaveAsSolution() { this.ExecuteFcuntion("SaveAsSolution"); }
        public void OpenSolution() { this.ExecuteFcuntion("OpenSolution"); }

        public void EditFrontendUI() { this.ExecuteFcuntion("EditFrontendUI"); }
    }
}
