/*
 * Models one node of a remote FTP directory tree for WPF data binding, raising PropertyChanged
 * when its selection or expansion state changes. A directory node starts with a single placeholder
 * child, so the tree can show it as expandable before anything is listed. GetHome builds the "/"
 * root and fills its first level at once. GetDirectories lists one remote folder through
 * ServerSDKAPI, using the static handle CVmObjectBase.mhandle and the path GetFullPath assembles
 * by walking Parent links. RefreshChildren swaps a node's placeholder for that listing, and
 * SearchRelativePath walks a slash-separated path through the tree, loading levels as it goes and
 * expanding every node it passes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VM.PlatformSDKCS;
using static VM.PlatformSDKCS.QualavexSdkDefine;

namespace DirectoryBrowser.Model
{
    public class DirectoryItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Name of the placeholder child. The constructor never gives a placeholder its own
        /// placeholder, which would otherwise recurse without end, and SearchRelativePath looks for
        /// this name to decide whether a node still needs loading.
        /// </summary>
        public const string LOADING_STR = "...loading...";                                      // 正在加载字符串
        /// <summary>
        /// Name of the root. NameInPath adds no slash after it, so every full path begins with a
        /// single "/".
        /// </summary>
        public const string HOME_NAME = "/";                                                    // 主目录

        // Method for notify the GUI that a property has changed.
        public void NotifyPropertyChanged(string propName)
        {
            // The event is null while no view has subscribed, so the check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #region Item Type

        public enum ItemType
        {
            Directory,
            File
        }
        #endregion

        /// <summary>
        /// Backing fields for IsSelected and IsExpanded; their setters raise a notification only
        /// when the value actually changes.
        /// </summary>
        private bool isSelected;       // 当前item是否被选择
        private bool isExpanded;       // 当前item是否被展开

        #region Properties
        //------------------------------------------------
        //
        //  父节点
        //  Keep track of the file system object's parent so we can
        //  access properies of the parent (e.g. the parent's path).
        //
        //------------------------------------------------
        public DirectoryItem Parent { get; private set; }
        //------------------------------------------------
        //
        //  当前项的显示名称.
        //  This MUST be public otherwise the binding will not work.
        //  Properties must be public for WPF binding to work.
        //
        //------------------------------------------------
        public string Name { get; private set; }

        //------------------------------------------------
        //
        //  显示在路径下信息    
        //  The name to display in the full path text box.
        //
        //------------------------------------------------
        public string NameInPath
        {
            get
            {
                // For example, a directory "logs" yields "logs/", the root yields "/", and a file
                // yields an empty string. A file's full path is therefore its parent directory's
                // path, which is why RefreshChildren appends Name for files.
                return (Type == ItemType.Directory) ?
                     (Name + ((Name == HOME_NAME) ? String.Empty : "/")) : String.Empty;
            }
        }
        //------------------------------------------------
        //
        //  隶属当前节点的子节点集合
        //  Returns the logical child items of this object.
        //
        //------------------------------------------------
        public ObservableCollection<DirectoryItem> Children { get; private set; }

        //------------------------------------------------
        //
        //  节点类型（文件夹或文件）
        //  Indicates whether this item is a file or directory.
        //  This controls whether we display the image to the
        //  left of the text box.
        //
        //------------------------------------------------
        public DirectoryItem.ItemType Type { get; private set; }

        //------------------------------------------------
        //
        //  文件大小      
        //  The file size of this object.
        //
        //------------------------------------------------
        public string Size { get; private set; }

        //------------------------------------------------
        //
        //  文件修改时间     
        //  The date of last modification of this object.
        //
        //------------------------------------------------
        public string DateModified { get; private set; }

        //------------------------------------------------
        //
        //  图片    
        //  The image to draw to the left of the text box.
        //
        //------------------------------------------------
        public ImageSource ItemIcon { get; private set; }
        //“已选择”状态
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }
        //“展开”状态
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (value != isExpanded)
                {
                    isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                }
            }
        }

        #endregion

        #region PropertyChangedEventHandler
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructors

        // 构造函数(初始化操作).
        public DirectoryItem(string name, DirectoryItem parent, DirectoryItem.ItemType type, string dataModified = "", string size = "")
        {
            Parent = parent;
            Name = name;
            Type = type;
            // Directories get a Children collection and the folder icon. Files keep Children and
            // ItemIcon null, and other methods test Children for null before using it.
            switch (Type)
            {                
                case ItemType.Directory:
                    Children = new ObservableCollection<DirectoryItem>();  // 文件夹对象需要创建子集容器
                    // The placeholder gives a new directory an expander in the tree; GetHome and
                    // RefreshChildren later replace it with real entries.
                    if (name != LOADING_STR)
                    {
                        Children.Add(new DirectoryItem(LOADING_STR, null, ItemType.Directory,"","")); // 创建一个临时节点 
                    }
                    Size = size;
                    DateModified = dataModified;
                    // A relative URI, resolved against the application's location when the image
                    // loads.
                    ItemIcon = new BitmapImage(new Uri("Img\\folder.png", UriKind.Relative));
                    break;
                default:
                    Size = size;
                    DateModified = dataModified;                    
                    break;
            }
        }

        #endregion

        //获取Home目录项
        public static DirectoryItem GetHome()
        {
            DirectoryItem di = new DirectoryItem(HOME_NAME, null, DirectoryItem.ItemType.Directory,"","");
            // Removes the placeholder the constructor added, because the root is listed right
            // away.
            di.Children.Clear();
            //获取Home目录下一级的所有目录以init所有一级目录
            foreach (DirectoryItem child in di.GetDirectories())
            {
                di.Children.Add(child);
            }
            return di;
        }

        /// <summary>
        /// Despite its name, returns both directories and files in listing order, each with this
        /// node as its Parent.
        /// </summary>
        protected List< DirectoryItem> GetDirectories()
        {
            List<DirectoryItem> directoriesAndFiles = new List<DirectoryItem>();
            // 获取FTP文件夹下的子文件和子文件夹
            FTP_REMOTE_FILE_LIST_INFO remoteFileListInfo = new FTP_REMOTE_FILE_LIST_INFO();
            // The listing is requested for this node's full path with a slash appended. On failure
            // the method returns an empty list, but it still frees any buffer the call filled.
            bool bRet = ServerSDKAPI.FtpRemoteFileList(CVmObjectBase.mhandle, GetFullPath() + "/", ref remoteFileListInfo, false);
            if (bRet)
            {
                // The SDK returns FileNum structures packed one after another from FTPFileInfos.
                // Entry i starts at i times the structure size, so entry 2 starts two structure
                // sizes past the pointer.
                for (int i = 0; i < remoteFileListInfo.FileNum; ++i)
                {
                    // 获取单个文件/文件夹
                    FTP_REMOTE_FILE_INFO remoteFileInfo = (FTP_REMOTE_FILE_INFO)Marshal.PtrToStructure(remoteFileListInfo.FTPFileInfos + (i * Marshal.SizeOf(typeof(FTP_REMOTE_FILE_INFO))), typeof(FTP_REMOTE_FILE_INFO));
                    //修正文件名、文件时间、文件权限(并移除末尾的空字符，不然会导致很多问题)
                    String sFileName = System.Text.Encoding.UTF8.GetString(remoteFileInfo.FileName).TrimEnd('\0');
                    String sFileTime = System.Text.Encoding.UTF8.GetString(remoteFileInfo.FileTime).TrimEnd('\0');
                    String sFilePermission = System.Text.Encoding.UTF8.GetString(remoteFileInfo.FilePermission).TrimEnd('\0');
                    //解析文件权限，识别文件夹，并获取文件大小
                    bool _isDir = sFilePermission.StartsWith("d");
                    // Files get their FileSize value formatted as "{0} KB" without conversion;
                    // directories get an empty size. The listed time is stored as DateModified.
                    DirectoryItem di = new DirectoryItem(sFileName, this, _isDir ? DirectoryItem.ItemType.Directory : DirectoryItem.ItemType.File, sFileTime, !_isDir? string.Format("{0} KB",remoteFileInfo.FileSize):"");
                    directoriesAndFiles.Add(di);
                }
            }
            //释放内存
            if (IntPtr.Zero != remoteFileListInfo.FTPFileInfos)
            {
                // Freed with FreeHGlobal, then zeroed so the pointer is not used again.
                Marshal.FreeHGlobal(remoteFileListInfo.FTPFileInfos);
                remoteFileListInfo.FTPFileInfos = IntPtr.Zero;
            }
            return directoriesAndFiles;
        }


        // 获取文件列表
        protected string GetFiles(string fileName)
        {        
            Int32 nBufferSize = 0;
            byte[] arrayListBuffer = new byte[0];
            String sList = string.Empty;
            // First call, made with an empty buffer. If it fails but reports a required size, a
            // buffer of that size is allocated and the call is repeated once.
            bool bRet = ServerSDKAPI.FtpRemoteList(CVmObjectBase.mhandle, fileName, ref nBufferSize, ref arrayListBuffer, false);
            if (!bRet && nBufferSize > 0)
            {
                arrayListBuffer = new byte[nBufferSize];
                bRet = ServerSDKAPI.FtpRemoteList(CVmObjectBase.mhandle, fileName, ref nBufferSize, ref arrayListBuffer, false);
            }
            if (bRet) {
                // Decodes the whole buffer as UTF-8; on failure the caller gets an empty string.
                return Encoding.UTF8.GetString(arrayListBuffer);
            }
            else
            {
                return string.Empty;
            }
          
        }
        
        // 获取全路径
        public string GetFullPath()
        {
            string fullPath = NameInPath;
            DirectoryItem parentItem = this;
            // Walks up to the root, prepending each ancestor's segment. For root "/" → "data" →
            // "img", the node "img" gives "img/", then "data/img/", then "/data/img/".
            while (parentItem.Parent != null)
            {
                parentItem = parentItem.Parent;
                fullPath = parentItem.NameInPath + fullPath;
            }
            return fullPath;
        }

        //刷新子项
        public void RefreshChildren()
        {
            // The root is skipped, so its children come only from GetHome. File nodes are skipped
            // too, because their Children is null.
            if (Name != HOME_NAME)
            {
                if (Children != null)
                {
                    // Clears the placeholder or any old entries before the new listing is added.
                    Children.Clear();
                    var childList = GetDirectories();
                    // Keys are the full path for directories and the parent path plus the name for
                    // files. Any listed child whose key is already present is not added.
                    var childName = Children.Select(a => a.GetFullPath() + (a.Type == ItemType.Directory ? string.Empty : a.Name)).ToList();

                    foreach (var child in childList)
                    {
                        if (!childName.Contains(child.GetFullPath() + (child.Type == ItemType.Directory ? string.Empty : child.Name)))
                        {
                            Children.Add(child);
                        }
                    }
                }
            }
        }
      

        public DirectoryItem SearchRelativePath(string path)
        {
            List<DirectoryItem> expandItems = new List<DirectoryItem> { this };

            DirectoryItem currentItem = this;
            // The starting node is refreshed first, so the first path segment is matched against a
            // current listing.
            currentItem.RefreshChildren();

            // For example, "/data/img" splits into "", "data" and "img". Empty segments, which
            // come from leading, trailing or doubled slashes, are skipped.
            var NameArray = path.Split('/');
            for (int i = 0; i < NameArray.Length; i++)
            {
                string dirName = NameArray[i];
                if (dirName != string.Empty)
                {
                    if ( dirName ==HOME_NAME && Name== HOME_NAME)
                    {
                        return this;
                    }

                    // Matches by exact Name and takes the first hit, so a file and a directory
                    // with the same name resolve to whichever was listed first.
                    var subItems = (currentItem.Children ?? Enumerable.Empty<DirectoryItem>()).Where(child => child.Name == dirName);
                    if (subItems.Count() > 0)
                    {
                        currentItem = subItems.First();
                        expandItems.Add(currentItem);
                        //如果有正在加载处理占位符结点
                        if (currentItem.Children != null && currentItem.Children.Where(child => child.Name == LOADING_STR).Count() > 0)
                            currentItem.RefreshChildren();                                       // 刷新子目录
                    }
                    else
                    {
                        // If any segment is missing, the method returns null and no node is
                        // expanded.
                        return null;
                    }
                }
            }
            // Expansion happens only after the whole path has resolved. It opens the start node
            // and every node along the path, so the tree view shows the target.
            foreach (var v in expandItems)
            {
                v.IsExpanded = true;
            }
            return currentItem;
        }

     
    }
}
