/*
 * Loads a parameter-display XML description into a list of categories, then binds the "Display"
 * category's objects to a VM module. InitNode is the main path: it loads the module's
 * "<ModuleTypeName>Display.xml", records the module as owner, appends dynamic objects described in
 * the module's user data, hands each object its server-side parameter info, and finally
 * initializes the objects' IOs. Reload releases IOs, clears the two cached views of the Display
 * category, reruns InitNode and raises ParamRootReloadEnd. Both caches, _DisplayCategory and
 * _displayObjects, hold onto the current Categorys and must be cleared whenever it is replaced.
 * PasteNode remaps feature references after a copy using an old-to-new object map.
 */
using Apps.UIHelper.Extern;
using Dorderix.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Apps.Interface;
using VM.PlatformSDKCS;
using Dorderix.Util;
using Apps.Log;
using VMControls.Interface;

namespace Apps.XmlParser
{
    [VmExternPath("[Display]")]
    public class ParamRoot : BaseNode, IOwner, IRoot, INotifyPropertyChanged, IVmExternPath, IReload
    {
        /// <summary>
        /// Top-level items of the loaded XML; lookups cast each item to Category, so an item of
        /// another type makes GetParamCategoryByName fail and return null.
        /// </summary>
        public ObservableCollection<object> Categorys;
        internal const string SavePreName = "[ParamRoot]_";

        /// <summary>
        /// Property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The property change invoker.
        /// </summary>
        /// <param name="proName">The property name.</param>
        protected virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }

        public event EventHandler ParamRootReloadEnd;
        internal void OnParamRootReloadEnd()
        {
            // Subscribers receive null as the EventArgs argument.
            if (ParamRootReloadEnd != null) ParamRootReloadEnd(this, null);
        }

        /// <summary>
        /// defaultNameSpace is switched to "Apps.XmlParser" only while base.Init runs and is then
        /// restored to its previous value.
        /// </summary>
        public override BaseNode Init(XmlNode node)
        {
            string saveNS = defaultNameSpace;
            defaultNameSpace = "Apps.XmlParser";
            base.Init(node);
            defaultNameSpace = saveNS;
            return this;
        }

        #region IOwner
        private object owner;
        public object Owner
        {
            get { return this.owner; }
            // Notifies only when the reference changes; InitNode writes the field directly, so
            // setting the owner there raises no PropertyChanged.
            set
            {
                if (this.owner != value)
                {
                    this.owner = value;
                    this.OnPropertyChanged("Owner");
                }
            }
        }
        #endregion

        public string _strDisplayImageName = "";

        public ParamRoot()
            : base()
        {
        }

        /// <summary>
        /// Load the configuration file to data object.
        /// </summary>
        /// <param name="path">The path of the configuration file.</param>
        /// <exception cref="System.Exception" />
        public ParamRoot(string path)
            : this()
        {
            try
            {
                loadXml(path, false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Load(byte[] fileData)
        {
            loadXml(fileData, false);
        }

        /// <summary>
        /// Gets the properties set.
        /// </summary>
        public ObservableCollection<object> CategorysA
        {
            get
            {
                return this.Categorys;
            }
            set
            {
                this.Categorys = value;
                this.OnPropertyChanged("CategorysA");
            }
        }

        internal Category GetParamCategoryByName(string groupName)
        {
            // With no categories loaded, this returns null without searching.
            if (Categorys != null)
            {
                try
                {
                    // SingleOrDefault throws when two categories share the name, and the cast
                    // throws on a non-Category item; both cases are swallowed and give null.
                    return Categorys.SingleOrDefault(p => (p as Category).Name == groupName) as Category;
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        private Category _DisplayCategory;
        private Category DisplayCategory
        {
            get
            {
                // Only a found category is cached; a miss stays null and is searched again on the
                // next access. Reload resets the cache.
                if (_DisplayCategory == null)
                {
                    _DisplayCategory = GetParamCategoryByName("Display");
                }
                return _DisplayCategory;
            }
        }

        public string strDisplayImageName
        {
            get
            {
                return this._strDisplayImageName;
            }
            // Unlike Owner and CategorysA, this setter raises no PropertyChanged.
            set
            {
                if (this._strDisplayImageName != value)
                {
                    this._strDisplayImageName = value;
                }
            }
        }

        #region IVmExternPath
        object IVmExternPath.GetExternNode(string sub)
        {
            // A null or empty path resolves to this root itself.
            if (sub == null || sub.Length == 0)
            {
                return this;
            }
            // Only the first dot-separated segment is used: for "Line1.Start" the display object
            // whose NameA is "Line1" is returned and "Start" is ignored.
            string[] subSplit = sub.Split('.');

            object bad = null;
            // Object here is the project's display-object type, not System.Object. Single throws
            // when no object or more than one matches the segment.
            bad = GetDisplayList().OfType<Object>().Single(p => p.NameA == subSplit[0]);

            return bad;
        }

        void IVmExternPath.PasteNode(object datas)
        {
            PasteNode(datas);
        }

        private void PasteNode(object datas)
        {
            // Pasting needs an IVmModule owner and a dictionary mapping source objects to their
            // copies; anything else is ignored.
            IVmModule module = Owner as IVmModule;
            var src = datas as Dictionary<object, object>;
            if (module == null || src == null)
            {
                return;
            }

            try
            {
                // The map is copied so the child pairs added below do not alter the caller's
                // dictionary.
                Dictionary<object, object> srcReplace = new Dictionary<object, object>(src);
                List<Object> objs = GetDisplayList().OfType<Object>().ToList();
                IVmModuleSet moduleSet = Owner as IVmModuleSet;
                if (moduleSet != null)
                {
                    // When no entry maps to this set, the default KeyValuePair has a null Key, so
                    // oldModuleSet is null and child mapping is skipped.
                    IVmModuleSet oldModuleSet = srcReplace.Where(p => p.Value == moduleSet).FirstOrDefault().Key as IVmModuleSet;
                    if (oldModuleSet != null)
                    {
                        IList oldChildrens = ((IChildren)oldModuleSet).Children;
                        IList newChildrens = ((IChildren)moduleSet).Children;
                        if (oldChildrens != null && newChildrens != null && oldChildrens.Count == newChildrens.Count)
                        {
                            // Children are paired by Name, not by position; an old child with no
                            // same-named new child maps to null. A key already in the map makes
                            // Add throw, which ends the whole paste in the catch below.
                            for (int i = 0; i < oldChildrens.Count; i++)
                            {
                                IVmModule oldChild = oldChildrens[i] as IVmModule;
                                IVmModule newChild = (newChildrens as IEnumerable<IVmModule>)?.FirstOrDefault(p => p.Name == oldChild?.Name);
                                srcReplace.Add(oldChild, newChild);
                            }
                        }
                    }
                }

                // Each Feature of each display object rewrites its references through the
                // completed map.
                foreach (Object obj in objs)
                {
                    if (obj.FeaturesB != null && obj.FeaturesB.Count > 0)
                    {
                        foreach (FeatureBase featureBase1 in obj.FeaturesB)
                        {
                            (featureBase1 as Feature)?.PasteFeature(srcReplace);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                string errStr = err.Message;
                VmException vme = err as VmException;
                if (vme != null)
                {
                    errStr = "ErrorCode = " + vme.errorCode + ".ErrorMessage = " + vme.errorMessage;
                }
                LogHelper.Error(errStr);
            }
        }

        void IVmExternPath.InitNode(object datas)
        {
            InitNode(datas);
        }

        private void InitNode(object datas)
        {
            IVmModule module = datas as IVmModule;
            if (module == null)
            {
                return;
            }
            string moduleTypeName = module.ModuleTypeName;
            //使用文件所在绝对路径而不是环境路径，部分公用的算法有不同版本，如相似图像查找
            string filePath = module.ModuleDir + string.Format(@"\{0}Display.xml", moduleTypeName);
            // The XML must be loaded before dynamic objects are appended to its Display
            // collection. ReloadProperty needs owner set, and IOs are initialized last, once the
            // object list is complete. For ModuleTypeName "Blob" the file is
            // "<ModuleDir>\BlobDisplay.xml".
            loadXml(filePath, true);
            owner = module;
            InitDynamicObject(module);
            ReloadProperty();
            InitVmIOs();
        }

        public void InitVmIOs()
        {
            IList<object> DisplayObjects = GetDisplayList();
            if (DisplayObjects != null)
            {
                // Each Display item is treated as a display object and asked to set up its IOs.
                foreach (object displayObject in DisplayObjects)
                {
                    (displayObject as Object).InitVmIOs();
                }
            }
        }

        private void DeInitVmIOs()
        {
            IList<object> DisplayObjects = GetDisplayList();
            if (DisplayObjects != null)
            {
                foreach (object displayObject in DisplayObjects)
                {
                    (displayObject as Object).FeaturesB.ToList().ForEach(p => p.DeInitVmIOs());
                }
            }
        }

        private void ReloadProperty()
        {
            try
            {
                QualavexSdkDefine.QUALAVEX_UI_OBJECT_PARAM_INFO_LIST objParamInfoList = null;
                IVmModule module;
                if ((module = this.owner as IVmModule) != null)
                {
                    // Parameter info is requested from the server SDK by module ID; without an
                    // IVmModule owner it stays null.
                    objParamInfoList = ServerSDKManager.serverSDKManager.mModuleManager.GetUIParamValueByObject(module.ID);
                }

                List<Object> nList = GetDisplayList().OfType<Object>().ToList();
                if (nList != null)
                {
                    QualavexSdkDefine.QUALAVEX_UI_OBJECT_PARAM_INFO[] paramInfos = objParamInfoList?.pUIObjParamInfo();
                    foreach (Object item in nList)
                    {
                        // Matching is by substring of the UTF-8 decoded parameter name, so an
                        // object named "Line" also receives entries such as "Line1Start". With no
                        // parameter info each object is given null.
                        List<QualavexSdkDefine.QUALAVEX_UI_OBJECT_PARAM_INFO> objParamInfos = paramInfos?.Where(p => StringUtil.UTF8GetString(p.strParamName).Contains(item.NameA)).ToList();
                        item.UpdateResultShowParam(objParamInfos);
                    }
                }
            }
            catch (Exception err)
            {
                string errStr = err.Message;
                VmException vme = err as VmException;
                if (vme != null)
                {
                    errStr = "ErrorCode = " + vme.errorCode + ".ErrorMessage = " + vme.errorMessage;
                }
                LogHelper.Error(errStr);
            }
        }
        #endregion IVmExternPath

        #region IReload
        void IReload.Reload()
        {
            // IOs are released while the old categories are still reachable. The cached category
            // and object list are cleared so the next lookup reads the reloaded collection.
            DeInitVmIOs();
            this._DisplayCategory = null;
            this._displayObjects = null;
            Categorys = new ObservableCollection<object>();
            // If owner is not an IVmModule, InitNode returns at once, leaving Categorys empty, yet
            // ParamRootReloadEnd is still raised.
            InitNode(owner);
            OnParamRootReloadEnd();
        }
        #endregion

        #region DynamicObject
        private void InitDynamicObject(VMControls.Interface.IVmModule module)
        {
            try
            {
                // The "DynamicObject" user-data entry lists the extra objects. Any failure,
                // including a display list that is not an ObjectCollection, is logged instead of
                // thrown.
                InitDynamicObject(module, module.UserData["DynamicObject"], GetDisplayList() as ObjectCollection);
            }
            catch (Exception err)
            {
                string errStr = err.Message;
                VmException vme = err as VmException;
                if (vme != null)
                {
                    errStr = "ErrorCode = " + vme.errorCode + ".ErrorMessage = " + vme.errorMessage;
                }
                LogHelper.Error(errStr);
            }
        }

        /// <summary>
        /// Data is a UTF-8 list of object names separated by ';', with empty segments dropped:
        /// "A;;B;" yields A and B. Names are prefixed with "DynamicObject_" to build user-data
        /// keys, and the prefix is stripped again to get the object name.
        /// </summary>
        private void InitDynamicObject(VMControls.Interface.IVmModule module, byte[] Data, ObjectCollection objCollection)
        {
            byte[] data = Data;
            if (data != null)
            {
                string dObjStr = StringUtil.UTF8GetString(data);
                var dObjNames = dObjStr.Split(';').Where(p => !string.IsNullOrEmpty(p)).Select(p => "DynamicObject_" + p);
                foreach (string dObjName in dObjNames)
                {
                    DynamicObject dynamicObject;
                    string objName = dObjName.Remove(0, "DynamicObject_".Length);
                    // Names already present in the collection, including objects from the XML, are
                    // skipped so that repeated initialization adds no duplicates.
                    if (objCollection.OfType<Object>().Any(p => p.Name == objName))
                    {
                        continue;
                    }
                    dynamicObject = new DynamicObject() { IsLoading = true };
                    dynamicObject.SetParentNode(objCollection.Parent);
                    dynamicObject.Name = objName;
                    dynamicObject.Features = new ObservableCollection<FeatureBase>();
                    // Features come from the key "DynamicObject_<name>_[Child]"; for object A with
                    // value "X;Y" this creates features X and Y.
                    byte[] data2 = module.UserData[dObjName + "_[Child]"];
                    if (data2 != null)
                    {
                        string dObjChildStr = StringUtil.UTF8GetString(data2);
                        if (dObjChildStr != null)
                        {
                            // Reassigning dObjNames does not affect the outer foreach, which keeps
                            // enumerating the sequence it started with.
                            dObjNames = dObjChildStr.Split(';').Where(p => !string.IsNullOrEmpty(p)).Select(p => "DynamicObject_" + dynamicObject.Name + "_" + p);
                            foreach (var featureName in dObjNames)
                            {
                                // Strips "DynamicObject_", the object name and the joining "_":
                                // for object A, "DynamicObject_A_X" becomes "X".
                                string name = featureName.Remove(0, "DynamicObject_".Length + dynamicObject.Name.Length + 1);
                                Feature feature = new Feature() { Name = name };
                                feature.SetParentNode(dynamicObject);
                                dynamicObject.Features.Add(feature);
                            }
                        }
                    }
                    objCollection.Add(dynamicObject);
                }
            }
        }
        #endregion DynamicObject

        /// <summary>
        /// Returns the live Items list of the Display category, so additions made through it are
        /// seen by every caller; null when no such category exists.
        /// </summary>
        public IList<object> GetDisplayList()
        {
            if (DisplayCategory != null)
            {
                return DisplayCategory.Items;
            }
            return null;
        }

        /// <summary>
        /// Snapshot of the Display items that are display objects, built on first use; later
        /// changes to Items are not seen until Reload clears it.
        /// </summary>
        IList<Object> _displayObjects;
        internal Object GetDisplayObject(int index)
        {
            if (_displayObjects == null)
            {
                _displayObjects = DisplayCategory != null ? DisplayCategory.Items.OfType<Object>().ToList() : new List<Object>();
            }
            // Out-of-range indexes give null: with three objects, index 3 or -1 returns null.
            return index < 0 ? null : (index > _displayObjects.Count - 1 ? null : _displayObjects[index]);
        }

        internal Object GetDisplayObject(string name)
        {
            if (_displayObjects == null)
            {
                _displayObjects = DisplayCategory != null ? DisplayCategory.Items.OfType<Object>().ToList() : new List<Object>();
            }
            // Matches on NameA and returns the first hit, or null.
            return _displayObjects.FirstOrDefault(p => p.NameA == name);
        }
    }
}
