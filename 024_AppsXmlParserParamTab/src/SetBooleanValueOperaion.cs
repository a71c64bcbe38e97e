/*
 * Writes a boolean taken from the first extra parameter into the executor's target when that
 * target is a Boolean parameter item. Params is not read, and the undo and original value methods
 * do nothing.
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
    /// 设置布尔值操作
    /// </summary>
    public class SetBooleanValueOperaion : IOperation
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
        public SetBooleanValueOperaion(string TName)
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
            // Defaults to false: a missing first extra parameter, or text that TryParse rejects
            // such as "yes", leaves false, while "true" in any letter case gives true.
            bool attrValue = false;
            // ExtraParams must not be null; its Length is read outside the try block.
            if (ExtraParams.Length > 0)
                bool.TryParse(ExtraParams[0], out attrValue);

            if (Executor != null && Executor.TargetObj != null)
            {
                try
                {
                    // A target of any other type is left unchanged without an error.
                    if (Executor.TargetObj is Boolean objectItem)
                    {
                        objectItem.CurValueA = attrValue;
                    }
                }
                catch (Exception ec)
                {
                    // The rethrow keeps only the message, so the original exception type and stack
                    // trace are lost.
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
