namespace App.XmlParser
{
    /// <summary>
    /// 运算符
    /// </summary>
    interface IOperator : IStackObject
    {
        /// <summary>
        /// 优先级
        /// </summary>
        int Priority { get; set; }

        /// <summary>
        /// 运算符对应的数学函数
        /// </summary>
        MathFun MathFun { get; set; }

        /// <summary>
        /// 作用于参数的个数
        /// <para>若为 0 表示以 0 个参数作用于运算符</para>
        /// <para>若为 1 表示以 1 个参数作用于运算符</para>
        /// <para>若为 2 表示以 2 个参数作用于运算符</para>
        /// <para>若为 3 表示以 3 个参数作用于运算符</para>
        /// </summary>
        int ParamCount { get; set; }

        /// <summary>
        /// 是否是函数
        /// <para>若为 TRUE 表示为函数</para>
        /// <para>若为 FALSE 表示不是函数</para>
        /// </summary>
        bool IsFun { get; set; }
    }
}
