/*
 * Represents one entry of a tool box tree. It exposes bindable properties that raise change
 * notifications, derives image paths from the item's DLL folder, and creates module instances from
 * assemblies loaded out of that folder. AddNewItem either builds a named custom type or finds the
 * assembly named after Info plus "Cs". In the second case it first loads the libraries listed in
 * Librarys.Config, then the main and Control DLLs, and instantiates a type assignable to
 * IVmModule. The delete command passes the folder and this item to ToolBoxData.
 */
using Apps.Data;
using Dorderix.Util;
using Mvvm.Commands;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using VMControls.Interface;

namespace VMControls.Data
{
    public class ToolBoxItemData : ItemData, IToolBoxData
    {
        public object GroupName
        {
            get { return GetParentNode(); }
        }

        #region .Property
        public string Info
        {
            get { return info; }
            set
            {
                if (info != value)
                {
                    info = value;
                    OnPropertyChanged("Info");
                }
            }
        }
        /// <summary>
        /// The getter appends "ADORNER" to the stored value, so a stored "GROUP" reads back as
        /// "GROUPADORNER", and null or empty reads as "NORMALADORNER". The setter compares against
        /// the raw stored value.
        /// </summary>
        public string DisplayType
        {
            get 
            {
                if (string.IsNullOrEmpty(displayType))
                {
                    return "NORMALADORNER";
                }
                return displayType + "ADORNER"; 
            }
            set
            {
                if (displayType != value)
                {
                    displayType = value;
                    OnPropertyChanged("DisplayType");
                }
            }
        }
        public bool IsGroupTool
        {
            // Requires the parent node to be a ToolBoxItemData; the result is true only when that
            // parent is named GroupTools.
            get { return (GroupName as ToolBoxItemData).Name == "GroupTools"; }
        }
        public string ImageEnablePath
        {
            get
            {
                // Group tools share one image in the folder above DirPath. For C:\Tools\Blob, the
                // last segment "Blob" is cut off, leaving "C:\Tools\", so the result is
                // C:\Tools\ImageEnable.png.
                if (IsGroupTool)
                {
                    var parentDirName = DirPath.Split(Path.DirectorySeparatorChar).Last();
                    var len = parentDirName.Length;
                    var parentPath = DirPath.Substring(0, DirPath.Length - len);
                    return Path.Combine(parentPath, "ImageEnable.png");
                }
                else
                {
                    // Other tools use a per-folder image prefixed with the folder name, e.g.
                    // C:\Tools\Blob\BlobImageEnable.png.
                    return Path.Combine(DirPath, DirPath.Split(Path.DirectorySeparatorChar).Last() + "ImageEnable.png");
                }
            }
        }
        public double ImageEnableSourceHeight
        {
            get
            {
                // Each read decodes the image again. The Uri constructor needs ImageEnablePath to
                // be an absolute path.
                var bimg = new BitmapImage(new Uri(ImageEnablePath));
                return bimg.PixelHeight;
            }
        }
        public double ImageEnableSourceWidth
        {
            get
            {
                var bimg = new BitmapImage(new Uri(ImageEnablePath));
                return bimg.PixelWidth;
            }
        }
        public string ImageHoverPath
        {
            get { return Path.Combine(DirPath, DirPath.Split(Path.DirectorySeparatorChar).Last() + "ImageHover.png"); }
        }
        public float Priority
        {
            get { return priority; }
            set
            {
                if (priority != value)
                {
                    priority = value;
                    OnPropertyChanged("Priority");
                }
            }
        }
        /// <summary>
        /// Read-only here; the value comes only through the public backing field.
        /// </summary>
        public string PriorityStrategyInfo { get { return priorityStrategyInfo; } }
        public string ToolTip
        {
            get { return toolTip; }
            set
            {
                if (toolTip != value)
                {
                    toolTip = value;
                    OnPropertyChanged("ToolTip");
                }
            }
        }
        #endregion
        /// <summary>
        /// These fields are public, and writing them directly skips OnPropertyChanged.
        /// </summary>
        public string info;
        public string displayType;
        public float priority;
        public string priorityStrategyInfo;
        public string toolTip;
        public string customInstanceFullName;
        const string DefaultClassName = "VM.Core.VmModule";
        public string DirPath { get; internal set; }//dll源文件的位置
        public bool IsInit = false; //是否初始化过
        public override string ToString()
        {
            return Name;
        }

        public object AddNewItem(object param)
        {
            // A configured custom type name takes precedence over assembly lookup.
            if (!string.IsNullOrEmpty(customInstanceFullName))
            {
                return ActivatorWrap.CreateInstance(customInstanceFullName, param, Name);
            }
            else
            {
                // Looks for an already loaded assembly by simple name, e.g. Info "Blob" matches
                // "BlobCs", so repeated calls skip loading.
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => string.Equals(p.GetName().Name, string.Format("{0}Cs", Info)));
                if (assembly == null)
                {
                    var configFile = string.Format(@"{0}\Librarys.Config", DirPath);
                    if (File.Exists(configFile))
                    {
                        // Listed dependency libraries are loaded before the main DLL, each only if
                        // the file exists under DirPath.
                        var libFiles = GetLibs(configFile);
                        libFiles.ToList().ForEach(p =>
                        {
                            var lib = string.Format(@"{0}\{1}", DirPath, p);
                            if (File.Exists(lib))
                            {
                                ActivatorWrap.LoadAssembly(lib, true);
                            }
                        });
                    }

                    ActivatorWrap.LoadAssembly(string.Format(@"{0}\{1}Cs.dll", DirPath, Info), true);
                    // Re-queries after loading; if no assembly with that name appears, assembly
                    // stays null and the GetTypes call below throws.
                    assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => string.Equals(p.GetName().Name, string.Format("{0}Cs", Info)));
                    // The Control DLL is optional and loaded after the main one.
                    if (File.Exists(string.Format(@"{0}\{1}Control.dll", DirPath, Info)))
                    {
                        ActivatorWrap.LoadAssembly(string.Format(@"{0}\{1}Control.dll", DirPath, Info), true);
                    }
                }
                var type = assembly.GetTypes().FirstOrDefault(p => typeof(IVmModule).IsAssignableFrom(p));
                return ActivatorWrap.CreateInstance(type, param);
            }
        }
        /// <summary>
        /// Reads the whole file, trims it, drops '\n' and splits on '\r', so "a.dll\r\nb.dll\r\n"
        /// gives ["a.dll","b.dll"]. An empty file yields one empty name, whose path then fails the
        /// existence check. Read errors are rethrown with the file path in the message.
        /// </summary>
        private string[] GetLibs(string libPath)
        {
            TextReader reader = null;
            string libStrs = null;
            try
            {
                reader = File.OpenText(libPath);
                libStrs = reader.ReadToEnd();
            }
            catch (Exception e)
            {
                throw new Exception("加载动态库配置文件异常:" + e.Message + "\r\n配置文件:" + libPath);
            }
            finally { if (reader != null) reader.Close(); }
            libStrs = libStrs.Trim().Replace("\n", "");
            return libStrs.Split('\r');
        }
        #region .删除

        private DelegateCommand deleteItemCommand = null;
        /// <summary>
        /// Created lazily on first access and reused afterwards.
        /// </summary>
        public ICommand DeleteItemCommand { get { return deleteItemCommand ?? (deleteItemCommand = new DelegateCommand(DeleteItemCommandExecute)); } }

        private void DeleteItemCommandExecute()
        {
            // Items without a DirPath cannot be deleted.
            if (!string.IsNullOrEmpty(DirPath))
            {
                ToolBoxData.DeleteToolItem(DirPath, this);
            }
        }
        #endregion

        #region IToolBoxData 成员


        /// <summary>
        /// Explicit interface implementation that forwards to the inherited Tag.
        /// </summary>
        object IToolBoxData.Tag
        {
            get { return Tag; }
            set { Tag = value; }
        }

        #endregion
    }
}
