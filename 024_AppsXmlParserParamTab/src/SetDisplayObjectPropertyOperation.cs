/*
 * Sets one named property on one display object of a module. SetDisplayObjectProperty finds the
 * module's display parameter root, picks the object with the given name and writes the value
 * through the A-suffixed property. The class also carries the executor, the target name and the
 * working flag, while its undo and original value methods do nothing.
 */
using System;
using System.Linq;
using Dorderix.Xml;
using VM.Core;
using VMControls.Interface;
using Apps.BaseData;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 设置DisplayObject属性操作类
    /// </summary>
    public partial class SetDisplayObjectPropertyOperation : IOperation
    {
        #region IOperation 成员


        /// <summary>
        /// 执行者
        /// </summary>
        public Setter Executor { set; get; }

        /// <summary>
        /// 目标对象名字
        /// </summary>
        public string TargetName = "";

        /// <summary>
        /// 改对象共工作状态
        /// </summary>
        private bool _Working = false;

        /// <summary>
        /// 操作是否正在进行
        /// </summary>
        public bool Working
        {
            get { return _Working; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="TName"></param>
        public SetDisplayObjectPropertyOperation(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// 设置显示对象的属性
        /// </summary>
        /// <param name="node"></param>
        /// <param name="objectName">需要设置属性的对象名</param>
        /// <param name="propertyName">需要设置的属性名</param>
        /// <param name="value"></param>
        public void SetDisplayObjectProperty(IVmModule node, string objectName, string propertyName, object value)
        {
            // A null module returns at once without writing anything.
            if (node == null) return;
            // The display root sits at the module's full path plus ".[Display]"; node must
            // implement IVmFullPath, because the cast result is dereferenced without a check.
            var paramItem = VmSolution.Instance[(node as IVmFullPath).FullPath + ".[Display]"] as ParamRoot;
            if (paramItem == null) return;

            // Single needs exactly one display object with that name; none or several make it
            // throw to the caller.
            var filterObject = paramItem.GetDisplayList().OfType<Object>().Single(p => p.NameA == objectName);
            if (filterObject != null)
            {
                // The property is addressed by name with "A" appended, so propertyName "Color"
                // writes ColorA.
                filterObject.SetPropertyValueByName(propertyName + "A", value);
            }
        }

        /// <summary>
        /// 重新操作
        /// </summary>
        public void ReOperate()
        {
        }

        /// <summary>
        /// 取得原始值
        /// </summary>
        public void GetOriginalValue()
        {
        }
        #endregion
    }
}
