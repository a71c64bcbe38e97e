/*
 * Clears one named property on the executor's target by writing null to it. The property name
 * comes from the first extra parameter with "A" appended; Params is not read, and the undo and
 * original value methods do nothing.
 */
using Dorderix.Xml;
using System;
using System.Windows;
using VM.Core;
using VM.Controls;
using VMControls.Interface;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 设置为空值操作
    /// </summary>
    public class SetValueNullOperaion : IOperation
    {
        /// <summary>
        /// 执行者
        /// </summary>
        public Setter Executor { set; get; }

        /// <summary>
        /// 目标对象名称
        /// </summary>
        public string TargetName = "";

        /// <summary>
        /// 该对象工作状态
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
        public SetValueNullOperaion(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// 执行操作
        /// </summary>
        /// <param name="Params"></param>
        /// <param name="ExtraParams"></param>
        public void Operate(object[] Params, string[] ExtraParams)
        {
            // With no extra parameter the name stays empty, and the property looked up is just
            // "A".
            string attrName = "";
            // ExtraParams must not be null; its Length is read outside the try block.
            if (ExtraParams.Length > 0)
                attrName = ExtraParams[0];

            if (Executor != null && Executor.TargetObj != null)
            {
                try
                {
                    // For ExtraParams[0] "CurValue" the write goes to CurValueA; unlike the typed
                    // value operations, any target type is tried.
                    Executor.TargetObj.SetPropertyValueByName(attrName + "A", null);
                }
                catch (Exception ec)
                {
                    // The rethrow keeps only the message and drops the original type and stack
                    // trace.
                    throw new Exception(ec.Message);
                }
            }
        }

        /// <summary>
        /// 重新操作
        /// </summary>
        public void ReOperate()
        {
        }

        #region IOperation 成员

        /// <summary>
        /// 取得原始值
        /// </summary>
        public void GetOriginalValue()
        {
        }
        #endregion
    }
}
