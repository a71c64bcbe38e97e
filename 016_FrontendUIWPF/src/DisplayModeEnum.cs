/*
 * Declares three display modes; Running is 0, so it is the default value.
 */
namespace FrontendUI.WPF
{
    public enum DisplayModeEnum
    {
        // 运行模式
        Running,
        // 编辑模式
        Editing ,
        // 预览模式
        Preview
    }
}
