namespace App.XmlParser
{
    /// <summary>
    /// 自定义MathFun
    /// </summary>
    /// <param name="args">算式自定义函数依赖的参数,可变参数可以个数在 0、1、2、3 之间</param>
    public delegate double MathFun(params double[] args);

}
