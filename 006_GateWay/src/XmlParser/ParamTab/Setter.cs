/*
 * One action of a trigger. It runs an IOperation created for it through OperationManager, passing
 * the semicolon-separated OperationParams, and may then write Value into a property of a target
 * NameValueItem. Init resolves that target by name and then asks the operation for its original
 * value; Operate does the work when a trigger fires.
 */
using System;
using System.Linq;
using Dorderix.Xml;

namespace GateWay.XmlParser.ParamTab
{
    public class Setter : BaseNode
    {
        ///<summary>
        ///类型：string
        ///默认值：None
        ///control 'Dorderix:NameValueItem' 'Name' name
        ///<summary>
        public string TargetName;
        ///<summary>
        ///类型：string
        ///默认值：None
        ///operation unit name
        ///<summary>
        public string OperationName;
        ///<summary>
        ///类型：string
        ///默认值：None
        ///operation unit params
        ///<summary>
        public string OperationParams;
        ///<summary>
        ///类型：string
        ///默认值：None
        ///get control Item Value
        ///<summary>
        public string PropertyName;
         
        /// <summary>
        /// Text written to the target's PropertyName + "A" property after the operation runs.
        /// </summary>
        public string Value;

        public NameValueItem TargetObj
        {
            get
            {
                return _TargetObj;
            }

            set
            {
                _TargetObj = value;
            }
        }

        private NameValueItem _TargetObj = null;

        public string TargetNameA
        {
            get
            {
                return TargetName;
            }

            set
            {
                TargetName = value;
            }
        }

        public string OperationNameA
        {
            get
            {
                return OperationName;
            }

            set
            {
                OperationName = value;
            }
        }

        public string OperationParamsA
        {
            get
            {
                return OperationParams;
            }

            set
            {
                OperationParams = value;
            }
        }

        public string PropertyNameA
        {
            get
            {
                return PropertyName;
            }

            set
            {
                PropertyName = value;
            }
        }

        public IOperation Operation
        {
            get;
            set;
        }
        /// <summary>
        /// The target is resolved before the operation is asked for its original value.
        /// </summary>
        public void Init()
        {
            GetTargetObj();
            if (Operation != null)
            {
                Operation.GetOriginalValue();
            }
        }
        public void CreatOperateInstance()
        {
            OperationManager.CreatInstanceBySetter(this);
        }

        public void Operate(object[] Params, bool needThrowException = false)
        {
            try
            {
                // A null Params becomes an empty array; OperationParams "a;b" becomes two
                // parameters "a" and "b", and null becomes none.
                if (Operation != null) Operation.Operate(Params ?? new object[] { }, OperationParams==null? new string[]{} : OperationParams.Split(';'));
                // The write happens only when both a property name and a resolved target exist;
                // PropertyName "IsEnabled" sets "IsEnabledA" to Value.
                if (PropertyName != null && TargetObj != null)
                { 
                    TargetObj.SetPropertyValueByName(PropertyName + "A", Value);
                }
            }
            catch (Exception ex)
            {
                // Failures are swallowed unless requested; when rethrown, only the message
                // survives.
                if (needThrowException)
                {
                    throw new Exception(ex.Message);
                }
            }
        }
        private void GetTargetObj()
        {

            if (!string.IsNullOrEmpty(TargetName))
            {
                // Walks up to the nearest Category and searches only its items; the walk stops at
                // that Category even when no item matches.
                for (BaseNode bn = base.GetParentNode() as BaseNode; bn != null; bn = bn.GetParentNode() as BaseNode)
                {
                    if (bn is Category)
                    {
                        Category cate = bn as Category;
                        TargetObj = cate.ItemsA.OfType<NameValueItem>().FirstOrDefault(p => p.Name == TargetName);                       
                        break;
                    }
                }
                // Falls back to the whole tree through the top node, which must be an
                // AlgorithmTabRoot.
                if (TargetObj == null) TargetObj = (this.GetTopBaseNode() as AlgorithmTabRoot).FindBaseNodeByName(TargetName) as NameValueItem;
                
            }
        }
        public override string ToString()
        {
            return OperationName;
        }
    }
}
