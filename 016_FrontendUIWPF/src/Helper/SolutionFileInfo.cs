/*
 * Holds a solution file's name and path as settable strings.
 */
namespace FrontendUI.WPF.Helper
{
    public class SolutionFileInfo
    {
        //文件的名字
        public string FileName { set; get; }

        //文件的路径
        public string FilePath { set; get; }
    }
}
