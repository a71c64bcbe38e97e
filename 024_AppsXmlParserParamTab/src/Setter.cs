/*
 * One action of a trigger: an optional operation built from OperationName, plus an optional write
 * of Value into the PropertyName property of a target item named by TargetName. The expected order
 * is CreatOperateInstance when the trigger is read, then Init to find the target and call
 * GetOriginalValue on the operation, then Operate on each firing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Dorderix.Xml;
using Apps.XmlParser.ParamTab;


namespace Apps.XmlParser.ParamTab
{
    public class Setter : BaseNode
    {
        #region 成员

        #region xml属性
        public string TargetName;
        public string OperationName;
        public string OperationParams;
        public string PropertyName;
        public string Value;
        #endregion
        #endregion

        #region 属性

        #region  自定义属性
        #region 成员属性
        NameValueItem _TargetObj = null;
        public string TargetNameA
        {
            get { return this.TargetName; }
            set { this.TargetName = value; }
        }
        public string OperationNameA
        {
            get { return this.OperationName; }
            set { this.OperationName = value; }
        }
        public string OperationParamsA
        {
            get { return this.OperationParams; }
            set { this.OperationParams = value; }
        }
        public string PropertyNameA
        {
            get { return this.PropertyName; }
            set { this.PropertyName = value; }
        }
        #endregion
        public NameValueItem TargetObj
        {
            get { return _TargetObj; }
            set { _TargetObj = value; }
        }

        public IOperation Operation { get; set; }
        #endregion
        #endregion

        #region 方法
        /// <summary>
        /// Until this runs, TargetObj stays null unless it is set from outside, and Operate then
        /// skips the property write.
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
            //创建操作类
            OperationManager.CreatInstanceBySetter(this);
        }
        // 执行设置，并保存设置结果   
        public void Operate(object[] Params, bool needThrowException = false)
        {
            try
            {
                // A null Params becomes an empty array, and OperationParams is split on ';'; for
                // example, "a;b" gives two strings and null gives none.
                if(Operation!=null)
                    Operation.Operate(Params ?? new object[0], OperationParams == null ? new string[] { } : OperationParams.Split(';'));

                // The write goes to PropertyName with an A suffix and passes the raw Value string,
                // after the operation has run.
                if (PropertyName != null && TargetObj != null)
                {
                    TargetObj.SetPropertyValueByName(PropertyName + "A", Value);
                }
            }
            catch (Exception e) {
                // Failures are swallowed unless needThrowException is true; in that case a new
                // Exception carries only the original message.
                if (needThrowException)
                {
                    throw new Exception(e.Message);
                }
            }

        }
        #endregion

        #region 方法
        /// <summary>
        /// Searches the items of the nearest Category ancestor for a NameValueItem whose Name
        /// equals TargetName. When that finds none, or no Category is above, it falls back to the
        /// name index of the top AlgorithmTabRoot, if there is one.
        /// </summary>
        private void GetTargetObj()
        {
            if (!string.IsNullOrEmpty(TargetName))
            {
                BaseNode node = GetParentNode() as BaseNode;
                while (node != null)
                {
                    if (node is Category)
                    {
                        Category category = node as Category;
                        TargetObj = category.ItemsA.OfType<NameValueItem>().FirstOrDefault(p => p.Name == TargetName);
                        break;
                    }
                    else
                    {
                        node = node.GetParentNode() as BaseNode;
                    }
                }
                if (this.TargetObj == null)
                    this.TargetObj = (this.GetTopBaseNode() as AlgorithmTabRoot)?.FindBaseNodeByName(TargetName) as NameValueItem;
            }
        }

        public override string ToString()
        {
            return OperationName;
        }
        #endregion

    }
}
