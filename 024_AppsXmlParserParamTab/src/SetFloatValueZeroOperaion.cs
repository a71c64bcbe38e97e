/*
 * Writes a float taken from the first extra parameter into the executor's target when that target
 * is a Float parameter item, using 0 when no value is given. Params is not read, and the undo and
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
    /// 设置为浮点值为0操作
    /// </summary>
    public class SetFloatValueZeroOperaion : IOperation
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
        public SetFloatValueZeroOperaion(string TName)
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
            // TryParse sets 0 on failure and uses the current culture, so "2.5" gives 2.5 while
            // "abc" or a missing parameter gives 0.
            float attrValue = 0;
            // ExtraParams must not be null; its Length is read outside the try block.
            if (ExtraParams.Length > 0)
                float.TryParse(ExtraParams[0], out attrValue);

            if (Executor != null && Executor.TargetObj != null)
            {
                try
                {
                    // Targets of any other type are left unchanged without an error.
                    if (Executor.TargetObj is Float objectItem)
                    {
                        objectItem.CurValueA = attrValue;
                    }
                }
                catch (Exception ec)
                {
                    // Only the message survives the rethrow; the original exception type and stack
                    // trace are dropped.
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
