/*
 * Lists the operating modes a controller supports: run once, repeat, or both.
 */
namespace FrontendUI.WPF.Controls
{
    public enum ControllerType
    {
        OnlyRunOnce,            // 只能操作一次
        OnlyContinueAndStop,    // 重复操作
        Both // 两种模式都有
    }
}
