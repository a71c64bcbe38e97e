namespace DirectoryBrowser
{
    /// <summary>The dialogs' common part: a path chosen on the platform's machine.</summary>
    public abstract class RemoteFileDialog
    {
        /// <summary>Shown beside the path as a hint of the files expected.</summary>
        public string Filter { get; set; }

        /// <summary>The remote folder the tree opens at ("/a/b"); home when it is not listed.</summary>
        public string InitialDirectory { get; set; }

        /// <summary>The chosen path, after ShowDialog returned true.</summary>
        public string FilePath { get; protected set; }

        /// <summary>The folder of the chosen path.</summary>
        public string GetDirectoryName()
        {
            return DirectoryBrowserWindow.GetDirectoryName(FilePath);
        }

        protected bool? ShowDialog(string title, bool folderOnly, bool mustExist)
        {
            DirectoryBrowserWindow window = new DirectoryBrowserWindow(title, InitialDirectory, Filter, folderOnly, mustExist);
            if (window.ShowDialog() != true)
                return false;
            FilePath = window.FilePath;
            return true;
        }
    }

    public class OpenFileDialog : RemoteFileDialog
    {
        /// <summary>Only a file the platform lists can be chosen.</summary>
        public bool CheckFileExists { get; set; }

        public string[] FileNames
        {
            get { return FilePath == null ? new string[0] : new[] { FilePath }; }
        }

        public bool? ShowDialog()
        {
            return ShowDialog("Open", false, CheckFileExists);
        }
    }

    public class SaveFileDialog : RemoteFileDialog
    {
        public bool? ShowDialog()
        {
            return ShowDialog("Save", false, false);
        }
    }

    public class FolderBrowserDialog : RemoteFileDialog
    {
        public bool? ShowDialog()
        {
            return ShowDialog("Folder", true, false);
        }
    }

    /// <summary>The remote open dialog as 006 calls it by reflection (DirectoryBrowser.FileDlgHelper in myLibs\DirectoryBrowser.dll).</summary>
    public class FileDlgHelper
    {
        /// <summary>The remote file chosen, or null when the dialog was cancelled.</summary>
        public string OpenFileDialog(bool checkFileExists, string filter)
        {
            DirectoryBrowser.OpenFileDialog dialog = new DirectoryBrowser.OpenFileDialog { CheckFileExists = checkFileExists, Filter = filter };
            return dialog.ShowDialog() == true ? dialog.FilePath : null;
        }
    }
}
