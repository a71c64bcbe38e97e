/*
 * Backs the dialog that adds a communication device. The first read of CommType scans the module
 * folder for module types. It preselects the first type and loads that type's parameter tree from
 * its AlgorithmTab.xml, with the PLC address category hidden. SelectedChangedCommand swaps the
 * selection, the default name and the tree together. AddCommand checks the name and builds a
 * CommunicationDevice from the selected module, the name and the tree. It hands the device to
 * CommunicationDeviceMgr, shows the PLC address parameters again and closes the dialog window.
 */
using GateWay.Data;
using GateWay.Localization;
using Apps.Localization;
using GateWay.XmlParser.ParamTab;
using VeldeDor.Controls;
using Mvvm.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using GateWayCommonLib;
using Apps.Log;


namespace GateWayFramework
{
    //添加通信设备
    public class AddComunicateDevice : NotifyPropertyChangedBaseNode
    {
        /// <summary>
        /// Base directory taken from CurrentPathHelper; every module path below is built from it
        /// with backslash separators.
        /// </summary>
        string  strDllName = CurrentPathHelper.Instance.GetCurrentPath();


        /// <summary>
        /// Cache for the discovered module list. It stays null only when neither module folder
        /// exists, so the getter repeats discovery on every read until one does.
        /// </summary>
        private ObservableCollection<EnumEntry> commTypes;
        public ObservableCollection<EnumEntry> CommType
        {
            get
            {
                // The first read runs discovery. For a non-empty result it preselects entry 0,
                // sets the device name to that entry's display name and loads its parameter tree.
                // The dialog therefore opens with a complete selection before any
                // selection-changed command runs.
                if (commTypes == null)
                {
                    commTypes = GetAllDveice();
                    if (commTypes != null && commTypes.Count > 0)
                    {
                        SelectedDeviceIndex = 0;
                        DeviceName = commTypes[0].DisplayName;
                        CurSelectComTye = commTypes[0];
                        LoadAlgorithmTabItems(commTypes[0].ReservedProperty.ToString());
                    }                  
                }
                return commTypes ; 
            }
        }

        //设备名称
        private string deviceName = "Device";
        /// <summary>
        /// Name the new device is created with. It is reset to the module's display name whenever
        /// the selection changes, replacing anything typed.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return deviceName;
            }
            set
            {
                if (deviceName != value)
                {
                    deviceName = value;
                    OnPropertyChanged("DeviceName");
                }
            }
        }

        private int selectedDeviceIndex = 0;
        public int SelectedDeviceIndex
        {
            get
            {
                return selectedDeviceIndex;
            }
            set
            {
                if (selectedDeviceIndex != value)
                {
                    selectedDeviceIndex = value;
                    OnPropertyChanged("SelectedDeviceIndex");
                }
            }
        }

        /// <summary>
        /// Parameter tree loaded for the selected module. It is passed unchanged to the new device,
        /// so values edited in the dialog carry over.
        /// </summary>
        private AlgorithmTabRoot deviceAlgorithmTabItems;
        //设备算法参数
        public AlgorithmTabRoot DeviceAlgorithmTabItems
        {
            get
            {
                return deviceAlgorithmTabItems;
            }
            set
            {
                deviceAlgorithmTabItems = value;
                OnPropertyChanged("DeviceAlgorithmTabItems");
            }
        }


        #region command
        //添加命令
        private DelegateCommand<object> _AddCommand;
        public ICommand AddCommand
        {
            get
            {
                if (_AddCommand == null)
                    _AddCommand = new DelegateCommand<object>(this.AddCmdExecute);
                return _AddCommand;
            }
        }
        /// <summary>
        /// Checks the name, builds the device from the current selection and hands it to
        /// CommunicationDeviceMgr. obj is expected to be the dialog window; if it is null or not a
        /// BaseWindow, nothing is added and nothing closes.
        /// </summary>
        private void AddCmdExecute(object obj)
        {
            if (string.IsNullOrEmpty(DeviceName))
            {
                VeldeDor.Controls.DorderixMessageBox.Show("In_NonameEmpty", MessageButtons.Normal, MessageIcons.Warning);
                return;
            }
            // The limit counts UTF-8 bytes, not characters. 127 ASCII letters pass, but 43 CJK
            // characters at 3 bytes each (129 bytes) are rejected.
            if (System.Text.Encoding.UTF8.GetByteCount(DeviceName) >= 128)
            {
                VeldeDor.Controls.DorderixMessageBox.Show("Lang_NameLong", MessageButtons.Normal, MessageIcons.Warning);
                return;
            }
            if (obj != null)
            {
                BaseWindow view = obj as BaseWindow;
                if (view != null)
                {
                    if (CurSelectComTye != null && CurSelectComTye is EnumEntry)
                    {
                        EnumEntry curModule = CurSelectComTye as EnumEntry;
                        // IsAddAddress is true when an AddressParam.xml for the module exists
                        // under either module root, for example <base>\Module\X\XAddressParam.xml.
                        string addressParamPath = strDllName + "\\Module\\" + curModule.Name + "\\"
                            + curModule.Name + "AddressParam.xml";
                        string gateWayAddressParamPath = strDllName + "\\GateWay\\Module\\" + curModule.Name + "\\"
                            + curModule.Name + "AddressParam.xml";
                        bool isAdd = File.Exists(addressParamPath) || File.Exists(gateWayAddressParamPath);
                        CommunicationDevice comDevice = new CommunicationDevice()
                        {
                            ModuleName = curModule.Name,
                            Name =DeviceName,
                            AlgorithmItems = DeviceAlgorithmTabItems,
                            IsAddAddress = isAdd,
                        };
                        try
                        {
                            // A nonzero return code shows its error text and returns with the
                            // dialog still open. An exception is logged and shown, but execution
                            // then falls through to the visibility step and the window closes.
                            var ret = CommunicationDeviceMgr.Instance.AddCommunicateDevice(comDevice);
                            if (ret != 0)
                            {
                                DorderixMessageBox.Show("添加模块失败,ErrorCode:" + Apps.ErrorCode.ErrorCodeInfo.GetErrorInfo(ret), MessageButtons.Normal, MessageIcons.Warning);                                
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            DorderixMessageBox.Show("添加模块失败,异常信息:" + ex.ToString(), MessageButtons.Normal, MessageIcons.Warning);
                            LogHelper.objLog.Error("添加模块失败,异常信息:" + ex.ToString());
                        }
                        // The PLC address parameters hidden while the dialog showed the tree are
                        // made visible again on the device's tree, which also notifies the
                        // manager.
                        SetPlcParamVisiable(comDevice.AlgorithmItems, true);
                    }                   
                    // The window closes even when no module is selected, so the dialog can be
                    // dismissed without adding anything.
                    view.Close();
                }
            }           
        }
    

        //选中改变命令
        private DelegateCommand<object> _selectedChangedCommand;
        public ICommand SelectedChangedCommand
        {
            get
            {
                if (_selectedChangedCommand == null)
                    _selectedChangedCommand = new DelegateCommand<object>(this.SelectChangedExecute);
                return _selectedChangedCommand;
            }
        }
        /// <summary>
        /// Switching module replaces the selection, the default device name and the whole parameter
        /// tree. An argument that is not an EnumEntry is ignored.
        /// </summary>
        private void SelectChangedExecute(object obj)
        {
            if (obj != null)
            {
                EnumEntry sel = obj as EnumEntry;
                if (sel != null)
                {
                    CurSelectComTye = sel;
                    DeviceName = sel.DisplayName;
                    LoadAlgorithmTabItems(sel.ReservedProperty.ToString());
                }
            }            
        }
        #endregion


        #region function
        /// <summary>
        /// Holds the EnumEntry last selected or preselected. Until the list loads with at least one
        /// entry it is null, and Add then only closes the window.
        /// </summary>
        private object CurSelectComTye;
        private bool JudgeNameRepeat(string devname)
        {
            try
            {
                //名称为空返回false，不进行后续处理
                if (string.IsNullOrEmpty(devname))
                {
                    return false;
                }
                var curDevice = CommunicationDeviceMgr.Instance.ItemsA.FirstOrDefault(x => (x as CommunicationDevice).Name == devname);
                return curDevice != null ? true : false;
                
            }
            catch (Exception)
            {
                return true;
            }
        }
        /// <summary>
        /// Loads a module's parameter tree through AlgorithmTabRoot.GetInstance and hides its PLC
        /// address category. An empty path leaves the previous tree in place. A load failure is
        /// only logged, and the previous tree is kept unless the failure happens after the new tree
        /// was assigned.
        /// </summary>
        private void LoadAlgorithmTabItems(string strAlgoXmlPath)
        {
            try
            {
                if (string.IsNullOrEmpty(strAlgoXmlPath))
                {
                    return;
                }
                DeviceAlgorithmTabItems = AlgorithmTabRoot.GetInstance(strAlgoXmlPath);

                SetPlcParamVisiable(DeviceAlgorithmTabItems, false);  
            }
            catch (Exception ex)
            {
                LogHelper.objLog.Error("load AlgorithmTabItems file is error," + ex.ToString());
                return;
            }           
        }


        //通用参数中的PLC寄存器参数设置可见属性
        private void SetPlcParamVisiable(AlgorithmTabRoot root, bool isVisible)
        {
            if (root == null)
            {
                return;
            }
            //公共参数的参数列表
            var category = (root.TabsA?[0] as Tab).CategorysA;
            if (category == null)
                return;

            Category tab_plcCate = (Category)category.FirstOrDefault(x => (x as Category).NameA == "Tab_PLCAddress");
            if (tab_plcCate == null)
            {
                return;
            }
            
            foreach (var item in tab_plcCate.ItemsA)
            {
                var nameValueItem = item as NameValueItem;
                if (nameValueItem != null)
                {
                    // Visibility and an empty group name are set on each NameValueItem; items of
                    // other types in the category are left as they are.
                    nameValueItem.CustomVisibleA = isVisible;
                    nameValueItem.GroupName = "";
                    OnPropertyChanged("GroupName");
                }
            }

            // Only showing the parameters notifies the manager; hiding them while the dialog loads
            // a tree does not.
            if (isVisible)
            {
                //将szl制表的元素个数添加到子设备的元素个数参数中
                CommunicationDeviceMgr.Instance.SetPlcParamEvent(root, false, 0, 0);
            }
        }

        /// <summary>
        /// Reads a whole file into an object of type T with XmlSerializer. A missing file or
        /// malformed XML throws, and GetAllDveice catches and logs that.
        /// </summary>
        private T deserialize_from_xml<T>(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamReader reader = new StreamReader(path))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        private void serialize_to_xml<T>(string path, T obj)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamWriter writer = new StreamWriter(path))
            {
                serializer.Serialize(writer, obj);
            }
        }

        /// <summary>
        /// Module under the base path is preferred, with GateWay\Module as the fallback; null is
        /// returned only when neither exists. If DeviceItemInfo.xml is present, its names sorted by
        /// ascending Priority set the list and its order. Otherwise every subdirectory becomes an
        /// entry. List.Sort is not stable, so equal priorities may come out in any order.
        /// </summary>
        private ObservableCollection<EnumEntry> GetAllDveice()
        {
            ObservableCollection<EnumEntry> commTypes = new ObservableCollection<EnumEntry>();
            string filePath = strDllName + "\\Module\\";
            if(!Directory.Exists(filePath))
            {
                filePath = strDllName + "\\GateWay\\Module\\";
            }

            try
            {
                if (!Directory.Exists(filePath))
                {
                    return null;
                }
                //获取各模块目录
                string[] directory = new string[] { };
                string ItemsFile = filePath + "DeviceItemInfo.xml";
                if (File.Exists(ItemsFile))
                {
                    DeviceItems deItems = deserialize_from_xml<DeviceItems>(ItemsFile);
                    deItems.Items.Sort((p1, p2) => p1.Priority.CompareTo(p2.Priority));//升序
                    directory = deItems.Items.Select(x => x.Name).ToArray();
                }
                else
                {
                    // GetDirectories returns full paths, while the XML branch gives bare names.
                    // The LastIndexOf substring below handles both: a name with no backslash gives
                    // index -1 and keeps the whole string.
                    directory = Directory.GetDirectories(filePath);
                }
                if (directory == null || directory.Length == 0)
                {
                    return commTypes;
                }

                for (int i = 0; i < directory.Length; i++)
                {
                    //模块名称
                    string name = directory[i].Substring(directory[i].LastIndexOf("\\") + 1);
                    // Example: module root <base>\Module\ and name Pump give ReservedProperty
                    // <base>\Module\Pump\PumpAlgorithmTab.xml. Value is the entry's position after
                    // sorting.
                    EnumEntry item = new EnumEntry()
                    {
                        Name = name,
						 DisplayName = AppLocalizationService.GetLang(name),
                        Value = i,
                        ReservedProperty = filePath + name + "\\" + name + "AlgorithmTab.xml"
                    };
                    item.Description = item.DisplayName;
                    commTypes.Add(item);
                }
               
            }
            catch (Exception ex)
            {
                // A failure partway through returns the entries collected so far, not null.
                LogHelper.objLog.Error("get device file is error," + ex.ToString());
            }
            return commTypes;
        }
        #endregion
    }

    /// <summary>
    /// Shape of DeviceItemInfo.xml: a DeviceItems root whose Items elements repeat directly under
    /// it with no wrapper element, each holding a Name and a Priority.
    /// </summary>
    [Serializable]
    [XmlRoot]
    public class DeviceItems
    {
        [XmlElement]
        public List<DeviceItemData> Items { get; set; }
    }
    /// <summary>
    /// Name is a module folder name under the module root; entries with a lower Priority value are
    /// listed first.
    /// </summary>
    [Serializable]
    public class DeviceItemData
    {
        [XmlElement]
        public string Name { get; set; }

        [XmlElement]
        public int Priority { get; set; }
    }

}
