using System;

namespace App.XmlParser
{
    /// <summary>
    /// 堆栈对象接口
    /// </summary>
    interface IStackObject
    {
        /// <summary>
        /// 符号
        /// </summary>
        string Symbol { get; set; }

        /// <summary>
        /// 堆栈对象的类型
        /// </summary>
        StackObjectType Type { get; set; }
    }

    /// <summary>
    /// 堆栈对象的类型
    /// </summary>
    public enum StackObjectType
    {
        /// <summary>
        /// 运算符
        /// </summary>
        Operator = 0,

        /// <summary>
        /// 操作数
        /// </summary>
        Operand = 1,

        /// <summary>
        /// 组运算符
        /// </summary>
        GroupOperator = 2
    }
}
