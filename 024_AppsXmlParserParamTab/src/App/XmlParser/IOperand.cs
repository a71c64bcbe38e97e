namespace App.XmlParser
{
    /// <summary>
    /// 操作数
    /// </summary>
    interface IOperand : IStackObject
    {
        /// <summary>
        /// Held as double to match the double arguments that MathFun takes.
        /// </summary>
        double Value { get;set;}
    }
}
