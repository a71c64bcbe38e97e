using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DirectoryBrowser.Model;

namespace DirectoryBrowser
{
    /// <summary>
    /// The tree of the platform machine's folders and files from its home ("/"), and the chosen
    /// path: a file's path, or with folderOnly the folder's ("/a/b/").
    /// </summary>
    public partial class DirectoryBrowserWindow : Window
    {
        readonly DirectoryItem home = DirectoryItem.GetHome();
        readonly bool folderOnly;
        readonly bool mustExist;

        public DirectoryBrowserWindow(string title, string initialDirectory, string filter, bool folderOnly, bool mustExist)
        {
            InitializeComponent();
            Title = title;
            FilterText.Text = filter;
            this.folderOnly = folderOnly;
            this.mustExist = mustExist;
            Tree.ItemsSource = new[] { home };
            home.IsExpanded = true;
            DirectoryItem start = string.IsNullOrEmpty(initialDirectory) ? null : home.SearchRelativePath(initialDirectory);
            (start ?? home).IsSelected = true;
        }

        public string FilePath
        {
            get { return PathBox.Text.Trim(); }
        }

        /// <summary>The folder part of a path: "/a/b.txt" gives "/a", "/b.txt" gives "/".</summary>
        public static string GetDirectoryName(string path)
        {
            int last = (path ?? string.Empty).TrimEnd('/').LastIndexOf('/');
            return last <= 0 ? DirectoryItem.HOME_NAME : path.Substring(0, last);
        }

        private void Tree_Expanded(object sender, RoutedEventArgs e)
        {
            // A folder is listed when it is first opened: its placeholder child gives way to its entries.
            DirectoryItem item = (e.OriginalSource as TreeViewItem)?.DataContext as DirectoryItem;
            if (item != null && item.Children.Any(child => child.Name == DirectoryItem.LOADING_STR))
                item.RefreshChildren();
        }

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A file's full path is its folder's, so in a folder dialog a file picks its folder.
            DirectoryItem item = e.NewValue as DirectoryItem;
            if (item != null && item.Name != DirectoryItem.LOADING_STR)
                PathBox.Text = item.GetFullPath() + (item.Type == DirectoryItem.ItemType.File && !folderOnly ? item.Name : string.Empty);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            string path = FilePath;
            if (path.Length == 0 || (mustExist && !IsListedFile(path)))
                return;
            DialogResult = true;
        }

        /// <summary>Whether the platform lists a file of that name in that folder.</summary>
        private bool IsListedFile(string path)
        {
            DirectoryItem folder = home.SearchRelativePath(GetDirectoryName(path));
            string name = path.Substring(path.LastIndexOf('/') + 1);
            return folder != null && folder.Children != null && folder.Children.Any(child => child.Type == DirectoryItem.ItemType.File && child.Name == name);
        }
    }
}
