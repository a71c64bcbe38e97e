/*
 * Defines the actions that a Setter runs against parameter-tab nodes, each one reached through the
 * Setter held in Executor. The show, hide, enable and disable actions follow one cycle:
 * GetOriginalValue records the state that ReOperate will restore, Operate applies the change and
 * sets Working, and ReOperate restores the state and clears Working. The restore value is a
 * constant per class, not read from the target. The category actions resolve their target inside
 * GetOriginalValue, so it must run before Operate and ReOperate. The other actions invoke a method
 * by reflection, or fetch an input/output or display feature and write it into the parent item's
 * property whose name is TargetName followed by "A".
 */
using System;
using System.Linq;
using System.Reflection;
using Dorderix.Util;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Hides the category named TargetName. Restoring makes it visible again, since OriginalValue
    /// is fixed at true.
    /// </summary>
    public class CategoryHiddenOperation : IOperation
    {
        public bool OriginalValue
        {
            get;
            set;
        }

        public bool Working
        {
            get
            {
                return _Working;
            }
        }

        public string TargetName = "";

        private Category TargetObj = null;

        private bool _Working = false;

        public CategoryHiddenOperation(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// Does nothing until GetOriginalValue has found the category.
        /// </summary>
        public void Operate(object[] Params, string[] ExtraParams)//隐藏
        {
            if (TargetObj != null)
            {
                TargetObj.CustomVisibleA = false;
                _Working = true;
            }
        }

        /// <summary>
        /// Finds the category by name under the executor's top node, which is expected to be an
        /// AlgorithmTabRoot.
        /// </summary>
        private void GetTargetObj()
        {
            if (!string.IsNullOrEmpty(TargetName))
            {
                TargetObj = (Executor.GetTopBaseNode() as AlgorithmTabRoot).FindCategoryByName(TargetName);
            }
        }

        public Setter Executor
        {
            get;
            set;
        }

        /// <summary>
        /// Expects TargetObj to have been resolved by GetOriginalValue.
        /// </summary>
        public void ReOperate()
        {
            TargetObj.CustomVisibleA = OriginalValue;
            _Working = false;
        }

        public void GetOriginalValue()
        {
            OriginalValue = true;
            GetTargetObj();
        }
    }

    /// <summary>
    /// Mirror of CategoryHiddenOperation: it shows the category, and restoring hides it, since
    /// OriginalValue is fixed at false.
    /// </summary>
    public class CategoryVisibleOperation : IOperation
    {
        public bool OriginalValue
        {
            get;
            set;
        }

        public bool Working
        {
            get
            {
                return _Working;
            }
        }

        public string TargetName = "";

        private Category TargetObj = null;

        private bool _Working = false;

        public CategoryVisibleOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)//显示
        {
            if (TargetObj != null)
            {
                TargetObj.CustomVisibleA = true;
                _Working = true;
            }
        }

        private void GetTargetObj()
        {
            if (!string.IsNullOrEmpty(TargetName))
            {
                TargetObj = (Executor.GetTopBaseNode() as AlgorithmTabRoot).FindCategoryByName(TargetName);
            }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public void ReOperate()
        {
            TargetObj.CustomVisibleA = OriginalValue;
            _Working = false;
        }

        public void GetOriginalValue()
        {
            OriginalValue = false;
            GetTargetObj();
        }
    }

    public class GetInsideDisplayModuleOperation : IOperation
    {
        public bool Working
        {
            get
            {
                return _Working;
            }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public string TargetName = "";

        private bool _Working = false;

        public GetInsideDisplayModuleOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)//显示
        {

        }

        public void ReOperate()
        {

        }

        public void GetOriginalValue()
        {
        }
    }

    /// <summary>
    /// Disables the Setter's target item, and ReOperate re-enables it because OriginalValue is
    /// always true. ReOperate expects Executor and its TargetObj to be set.
    /// </summary>
    public class DisEnableOperation : IOperation
    {
        public bool OriginalValue
        {
            get;
            set;
        }

        public bool Working
        {
            get
            {
                return _Working;
            }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public string TargetName = "";

        private bool _Working = false;

        public DisEnableOperation(string TName)
        {
            TargetName = TName;
        }

        public void ReOperate()
        {
            Executor.TargetObj.EnableA = OriginalValue;
            _Working = false;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            if (Executor != null && Executor.TargetObj != null)
            {
                Executor.TargetObj.EnableA = false;
                _Working = true;
            }
        }

        public void GetOriginalValue()
        {
            OriginalValue = true;
        }
    }

    public class DoInitOperaion : IOperation
    {
        public bool Working
        {
            get
            {
                return _Working;
            }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public string TargetName = "";

        private bool _Working = false;

        public DoInitOperaion(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// Runs the target's initialisation once. There is nothing to restore.
        /// </summary>
        public void Operate(object[] Params, string[] ExtraParams)
        {
            if (Executor != null && Executor.TargetObj != null)
            {
                Executor.TargetObj.InniterBusiness();
            }
        }

        public void ReOperate()
        {

        }

        public void GetOriginalValue()
        {
        }
    }

    /// <summary>
    /// Mirror of DisEnableOperation: it enables the target, and restoring disables it.
    /// </summary>
    public class EnableOperation : IOperation
    {
        public bool OriginalValue
        {
            get;
            set;
        }

        public bool Working
        {
            get
            {
                return _Working;
            }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public string TargetName = "";

        private bool _Working = false;

        public EnableOperation(string TName)
        {
            TargetName = TName;
        }

        public void ReOperate()
        {
            Executor.TargetObj.EnableA = OriginalValue;
            _Working = false;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            if (Executor != null && Executor.TargetObj != null)
            {
                Executor.TargetObj.EnableA = true;
                _Working = true;
            }
        }

        public void GetOriginalValue()
        {
            OriginalValue = false;
        }
    }

    public class ExcuteMethodOperation : IOperation
    {
        public bool Working
        {
            get
            {
                return _Working;
            }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public string TargetName = "";

        private object TargetObj = null;

        private bool _Working = false;

        public ExcuteMethodOperation(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// Calls a public parameterless method named by the first extra parameter. The method is
        /// called on the Setter's target, or failing that on the nearest NameValueItem ancestor.
        /// </summary>
        public void Operate(object[] Params, string[] ExtraParams)
        {
            NameValueItem _this = Executor.TargetObj ?? Executor.GetParentNode<NameValueItem>();
            string ItemName = "";
            if (ExtraParams.Length > 0)
            {
                ItemName = ExtraParams[0];
            }

            if (_this != null && !string.IsNullOrEmpty(ItemName))
            {
                Type myType = _this.GetType();

                try
                {
                    // A name that matches no public method leaves myMethod null, so Invoke throws.
                    // Any error is rethrown as a plain Exception that carries only the message,
                    // without the original type.
                    MethodInfo myMethod = myType.GetMethod(ItemName);
                    myMethod.Invoke(_this, null);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }

        private void GetTargetObj()
        {
            if (!string.IsNullOrEmpty(TargetName))
            {
                AlgorithmTabRoot temp = Executor.GetTopBaseNode() as AlgorithmTabRoot;
                if (temp != null)
                {
                    TargetObj = temp.FindBaseNodeByName(TargetName);
                }
            }
        }



        public void ReOperate()
        {
        }

        public void GetOriginalValue()
        {
        }
    }

    public class GetCategoryOperation : IOperation
    {
        public bool Working
        {
            get
            {
                return _Working;
            }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public string TargetName = "";

        private bool _Working = false;

        public GetCategoryOperation(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// Puts an input or output of the owning module, named by ExtraParams[0], into the parent
        /// item's property TargetName + "A". With no extra parameter it throws a localized
        /// missing-parameter error.
        /// </summary>
        public void Operate(object[] Params, string[] ExtraParams)
        {
            NameValueItem _this = Executor.GetParentNode<NameValueItem>();
            string ObjectName;
            if (ExtraParams.Length > 0)
            {
                ObjectName = ExtraParams[0];
                if (_this != null)
                {
                    AlgorithmTabRoot top = _this.GetTopBaseNode() as AlgorithmTabRoot;//这里只能用AlgorithmTabRoot
                    if (top != null && top.Owner != null)
                    {
                        VM.Core.VmModule module = top.Owner as VM.Core.VmModule;
                        object obj = top.GetInOutputByName(ObjectName, null);
                        // When the name is not found, a dynamic I/O object is created by
                        // reflection and the lookup is retried with it. The type name is built
                        // from this namespace and the module type, for example
                        // "Apps.XmlParser.ParamTab.BlobDynamicIO" for module type "Blob".
                        if (obj == null)
                        {
                            string dyName = string.Format("{0}.{1}DynamicIO", GetType().Namespace, module.ModuleTypeName);
                            object dyod = ActivatorWrap.CreateInstance(dyName, new object[] { ObjectName, top });
                            obj = top.GetInOutputByName(ObjectName, dyod);
                        }
                        try
                        {
                            // The property name is TargetName plus "A". The value is written
                            // through SetPropertyValueByNameNotrigger.
                            _this.SetPropertyValueByNameNotrigger(TargetName + "A", obj);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message);
                        }
                    }
                }
            }
            else
            {
                throw new Exception(Localization.AppLocalizationService.GetLang(_this.Name) + Localization.AppLocalizationService.GetLang("缺少参数") + " :" + Localization.AppLocalizationService.GetLang(Executor.OperationName));
            }
        }

        /// <summary>
        /// Returns null for a null module and otherwise delegates to the module's own lookup.
        /// </summary>
        public object GetCategory(VM.Core.VmModule node, string objectName)
        {
            if (node == null)
                return null;
            else
                return node.GetInOutputByName(objectName);
        }

        public void ReOperate()
        {
        }

        public void GetOriginalValue()
        {
        }
    }

    public class GetDisplayObjectFeatureOperation : IOperation
    {
        public bool Working
        {
            get
            {
                return _Working;
            }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public string TargetName = "";

        private bool _Working = false;

        public GetDisplayObjectFeatureOperation(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// Same pattern as GetCategoryOperation, but it needs two extra parameters, an object name
        /// and a feature name. It stores the object's named feature instead of the object.
        /// </summary>
        public void Operate(object[] Params, string[] ExtraParams)
        {
            NameValueItem _this = Executor.GetParentNode<NameValueItem>();
            string ObjectName, FeatureName;
            if (ExtraParams.Length > 1)
            {
                ObjectName = ExtraParams[0];
                FeatureName = ExtraParams[1];
                if (_this != null)
                {
                    AlgorithmTabRoot top = _this.GetTopBaseNode() as AlgorithmTabRoot;
                    if (top != null && top.Owner != null)
                    {
                        VMControls.Interface.IVmModule module = top.Owner as VMControls.Interface.IVmModule;
                        object obj = GetDisplayObjectFeature(module, ObjectName, FeatureName);
                        try
                        {
                            _this.SetPropertyValueByNameNotrigger(TargetName + "A", obj);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message);
                        }
                    }
                }
            }

            else
            {
                throw new Exception(Localization.AppLocalizationService.GetLang(_this.Name) + Localization.AppLocalizationService.GetLang("缺少参数") + " :" + Localization.AppLocalizationService.GetLang(Executor.OperationName));
            }
        }

        public static object GetDisplayObjectFeature(VMControls.Interface.IVmModule node, string objectName, string featureName)
        {
            if (node == null)
                return null;
            else
            {
                ParamRoot o = VM.Core.VmSolution.Instance[(node as VMControls.Interface.IVmFullPath).FullPath + ".[Display]"] as ParamRoot;//这里存在加载顺序问题，有的时候会取不到
                if (o == null)
                    return null;
                // Here Object is the ParamTab type of that name, not System.Object, because types
                // in the enclosing namespace take precedence over using directives. Single throws
                // when no display object, or more than one, has this name.
                Object so = o.GetDisplayList().OfType<Object>().Single(p => p.NameA == objectName);
                return so.GetFeatureByName(featureName);
            }
        }

        public void ReOperate()
        {
        }

        public void GetOriginalValue()
        {
        }
    }
}
