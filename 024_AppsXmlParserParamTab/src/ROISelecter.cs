/*
 * Keeps an editable list of regions of interest (ROIs) for one algorithm parameter and converts
 * between that list and a packed byte buffer stored under ComName in the parameter source. Writing
 * goes from NormalizeROIList through NormalizeReversParse into CurValueA, then through
 * SetParamUnit and SetBinaryData. Reading goes through GetBinaryData and OnGetValueCompleted into
 * NormalizeParseRoiProtocol, which rebuilds the list. The buffer is a run of records, each a type
 * byte, an index byte and a fixed-size struct or a counted polygon. One set of flags tracks the
 * chosen drawing tool and a second set tracks the icon for the current ROI. Selecters under the
 * same AlgorithmTabRoot coordinate through ROISelecters, so only one of them draws or holds a
 * selection at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;
using System.Xml;

using Apps.BaseData;
using Apps.Data;
using Apps.Log;
using Apps.XmlParser;
using Apps.XmlParser.ItemInterface;
using DorderixExternalCall.Common;
using Microsoft.Win32;
using Mvvm.Commands;
using VMControls.BaseInterface;
using VMControls.Interface;
using VMControls.RenderInterface;
using Apps.Localization;
using VM.Controls;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// ROI选择
    /// </summary>
    [Serializable]
    public class ROISelecter : NameValueItem, IGetROI, IGroupRunParam,IROISelecter, IGroupRunParamWithMultiParams
    {
        /// <summary>
        /// Roi数量 最大数量
        /// </summary>
        public int RoiMaxNum = 8;

        /// <summary>
        /// 是否全图可见
        /// </summary>
        public bool FullScreenEnable = true;

        public bool IsCurROI = true;
        /// <summary>
        /// 是否显示序列编辑
        /// </summary>
        public bool IsDisplaySeq = false;
        /// <summary>
        /// 是否监听结果视图的事件
        /// </summary>
        public bool IsListenResultView = false;
        /// <summary>
        /// When true, SetValue and IGroupRunParamWithMultiParams.SetAllData also write the
        /// "width,height" image size string next to the ROI bytes. When false, only the ROI bytes
        /// and labels are written.
        /// </summary>
        internal bool needSetImageSize { get; set; } = true;

        public static int MaxPolygonPointNum = 32;

        /// <summary>
        /// Compared by reference in IROISelecter.DoRoiSelect. Because it is static, every selecter
        /// in the process compares against the same instance.
        /// </summary>
        public static IROI OldROI = new RectROIModel();

        /// <summary>
        /// Decides how the ROIs are used. AVOID changes the empty-list record and gives polygons a
        /// mask model. ONLY blocks copying and, unless FullScreenEnable is set, deleting.
        /// ONLY_AVOID turns off old-ROI replacement in ClearOldROI. UpateUseType copies this value
        /// into UseType.
        /// </summary>
        public ROIUseType SelectType;

        /// <summary>
        /// Last packed ROI buffer read from or written to the parameter source. CurValueA exposes
        /// it and raises a change on every assignment.
        /// </summary>
        private byte[] CurValue;

        public string DefaultValue;

        /// <summary>
        /// Last buffer sent by SetValue. It is kept so a re-encoded list that is byte-for-byte
        /// identical causes no write. It is null until the first write, so the first call always
        /// goes through.
        /// </summary>
        private byte[] PreValue;

        /// <summary>
        /// Text listing the ROI kinds this parameter offers. The code only runs substring checks on
        /// it ("DoubleBox" and the LineBox and SeqBox enum names), so any text containing those
        /// words matches.
        /// </summary>
        public string ROISelection;

        /// <summary>
        /// Tool-selection flags, changed through the matching *A properties. DoRadioButton clears
        /// them with SelectNone and then sets the one chosen, so after a button press at most one
        /// of them is set.
        /// </summary>
        protected bool FullScreen;
        protected bool Box;
        protected bool DoubleBox;
        protected bool QuadraBox;
        protected bool SectorRing;
        protected bool Sector;
        protected bool OverSector;
        protected bool SectorRing2;
        protected bool Polygon;
        protected bool LineCaliper;
        protected bool CircleCaliper;
        protected bool Point;
        protected bool Line;
        protected bool CircleMes;
        protected bool SectorCaliper;
        protected bool MatrixCircle;

        /// <summary>
        /// Icon flags, one per shape kind, showing which kind the current ROI is. ClearSelected
        /// turns them all off before SelectRoiIcon turns on the one that matches.
        /// </summary>
        private bool FullScreen_ModuleEnable;
        private bool Box_ModuleEnable;
        private bool UroBox_ModuleEnable;
        private bool DoubleBox_ModuleEnable;
        private bool QuadraBox_ModuleEnable;
        private bool SectorRing_ModuleEnable;
        private bool SectorRing2_ModuleEnable;
        private bool Polygon_ModuleEnable;
        private bool LineCaliper_ModuleEnable;
        private bool CircleCaliper_ModuleEnable;
        private bool Point_ModuleEnable;
        private bool Line_ModuleEnable;
        private bool CircleMes_ModuleEnable;
        private bool Sector_ModuleEnable;
        private bool OverSector_ModuleEnable;
        private bool SectorCaliper_ModuleEnable;
        private bool MatrixCircle_ModuleEnable;

        /// <summary>
        /// Set by DrawROI. While true, ValueChangedCmdExecute skips DoRadioButton, so the requested
        /// RoiType is used without checking or changing the tool flags.
        /// </summary>
        protected bool isCustom;

        /// <summary>
        /// Starts as IMAGE and changes only through UpateUseType. SelectRoiIcon checks it for
        /// ONLY_AVOID to decide whether an unselected ROI may still choose the icon.
        /// </summary>
        protected ROIUseType UseType = ROIUseType.IMAGE;

        /// <summary>
        /// Filled by GetStructBytes with the raw struct bytes of each record, grouped by type in
        /// buffer order. IROISelecter.UpdateROI removes each entry once it has been applied to a
        /// ROI, so every record is used at most once per update.
        /// </summary>
        Dictionary<ROIType, List<byte[]>> RoiByteData = new Dictionary<ROIType, List<byte[]>>();

        [NonSerialized]
        private DelegateCommand<object> _ValueChangedCommand = null;
        private System.Windows.Input.ICommand _DragingChangedCommand = null;

        /// <summary>
        /// Created lazily on first access. The view sends true when a drag starts and false when it
        /// ends.
        /// </summary>
        public ICommand DragingChangedCommand
        {
            get { return _DragingChangedCommand ?? (_DragingChangedCommand = new DelegateCommand<object>(DragingChangedCommandExecute)); }
        }

        /// <summary>
        /// Expects a boxed bool. While a drag is in progress _CanUpdateROI is false, so
        /// IROISelecter.UpdateROI does not overwrite the ROI geometry being dragged with buffer
        /// values.
        /// </summary>
        private void DragingChangedCommandExecute(object data)
        {
            bool isDraging = (bool)data;
            _CanUpdateROI = !isDraging;
        }

        [NonSerialized]
        private DelegateCommand _ROIValueChangedCommand = null;

        /// <summary>
        /// 选中的结果  
        /// </summary>
        public byte[] CurValueA
        {
            get { return CurValue; }
            set
            {
                CurValue = value;
                OnPropertyChanged("CurValueA");
            }
        }

        /// <summary>
        /// FullScreenEnable decides two things. DoRoiSelect uses it to decide whether the
        /// full-image icon may light up when the list is empty. CanDeleted uses it to allow
        /// deleting even when SelectType is ONLY.
        /// </summary>
        public bool FullScreenEnableA
        {
            get { return FullScreenEnable; }
            set
            {
                FullScreenEnable = value;
                OnPropertyChanged("FullScreenEnableA");
            }
        }

        /// <summary>
        /// True when any listed shape icon flag is on. The full-image, double-box, quadra-box and
        /// second-sector-ring flags do not count. Each listed flag's setter raises IsHaveData, and
        /// so do the image size setters.
        /// </summary>
        public bool IsHaveData
        {
            get
            {
                if (Box_ModuleEnable ||
                UroBox_ModuleEnable ||
                SectorRing_ModuleEnable ||
                Sector_ModuleEnable ||
                SectorCaliper_ModuleEnable ||
                Polygon_ModuleEnable ||
                LineCaliper_ModuleEnable ||
                CircleCaliper_ModuleEnable ||
                Point_ModuleEnable ||
                Line_ModuleEnable ||
                CircleMes_ModuleEnable ||
                OverSector_ModuleEnable ||
                 MatrixCircle_ModuleEnable)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs base parsing first, then passes SelectType to the ROI collection and syncs its
        /// visibility. It subscribes to its own PropertyChanged so that later CustomVisibleA
        /// changes keep the collection's visibility in step.
        /// </summary>
        public override Dorderix.Xml.BaseNode Init(XmlNode node)
        {
            base.Init(node);
            NormalizeROIList.UseType = SelectType;
            SetCollectionVisible();
            PropertyChanged += ROISelecter_PropertyChanged;
            return this;
        }
        /// <summary>
        /// Reacts to one property name only. Every other change notification raised by this item
        /// passes through untouched.
        /// </summary>
        private void ROISelecter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var pName = e.PropertyName;
            switch (pName)
            {
                case "CustomVisibleA":
                    SetCollectionVisible();
                    break;
            }
        }

        /// <summary>
        /// Copies CustomVisible to the collection through its IROIVisible interface, so hidden
        /// selecters also hide their drawn ROIs.
        /// </summary>
        private void SetCollectionVisible()
        {
            ((IROIVisible)NormalizeROIList).IsVisible = CustomVisible;
        }

        /// <summary>
        /// Hiding the item also leaves drawing mode and clears the tool flags through StopDrawROI,
        /// so a hidden selecter cannot stay root.SelectedROI.
        /// </summary>
        public override bool CustomVisibleA
        {
            get => base.CustomVisibleA;
            set
            {
                base.CustomVisibleA = value;
                if (!value)
                {
                    StopDrawROI();
                }
            }
        }

        public bool IsAvoid
        {
            get => SelectType == ROIUseType.AVOID;
        }



        /// <summary>
        /// Raises a change only when the text actually differs.
        /// </summary>
        public string ROISelectionA
        {
            get { return ROISelection; }
            set
            {
                if (ROISelection != value)
                {
                    ROISelection = value;
                    OnPropertyChanged("ROISelectionA");
                }
            }
        }

        /// <summary>
        /// ROI currently picked in this selecter. ClearOtherROIGroup clears it when another
        /// selecter takes the selection, and DoRoiDeleted clears it when that exact ROI is removed.
        /// </summary>
        private IROI _CurROIData;
        public IROI CurROIData
        {
            get { return _CurROIData; }
            set
            {
                if (_CurROIData != value)
                {
                    _CurROIData = value;
                    OnPropertyChanged("CurROIData");
                }
            }
        }

        /// <summary>
        /// The same collection object as NormalizeROIList, exposed under the base collection type
        /// for bindings and interface users.
        /// </summary>
        public ObservableRangeCollection<IROI> ROIList
        {
            get { return NormalizeROIList; }
        }

        private AlgorithmTabRoot _Root = null;

        public ROIObservableRangeCollection<IROI> NormalizeROIList { get; set; } = new ROIObservableRangeCollection<IROI>();

        /// <summary>
        /// Looked up once through GetParentNode and cached in _Root. Members that need the root
        /// only during drawing use GetTopBaseNode instead.
        /// </summary>
        private AlgorithmTabRoot Root
        {
            get
            {
                if (_Root == null)
                {
                    _Root = GetParentNode<AlgorithmTabRoot>();
                }
                return _Root;
            }
        }

        private void ROIVisibleChanged()
        {
            OnPropertyChanged("IsCurROIA");
        }

        public void UpdateRoiBySelf()
        {
        }

        /// <summary>
        /// Reads the current buffer from ParamsSource when it exposes IUserBytesData, stores it in
        /// CurValueA and splits it into RoiByteData by ROI type. If the read throws, the method
        /// logs, shows the error with the module id and name, and returns with RoiByteData left as
        /// before. The index byte of each record is read and then ignored here.
        /// </summary>
        private void GetStructBytes()
        {
            if (this.ParamsSource is IUserBytesData a) //结构体的方式
            {
                try
                {
                    this.CurValueA = a[ComName];
                }
                catch (Exception ex)
                {
#pragma warning disable CS0436 // 类型与继承的成员冲突
                    // Used only to add module identity to the error text. The owner is assumed to
                    // be an IVmModule.
                    var module = Root.Owner as IVmModule;
#pragma warning restore CS0436 // 类型与继承的成员冲突
                    var msg = $"error:{ex.Message},name:{ComName},moduleId;{module.ID},moduleName:{module.ModuleTypeName}";

                    LogHelper.Error(msg);
                    DorderixMessageBox.Show(msg, MessageIcons.Error, false);
                    return;
                }

                // Cleared before refilling, so entries from an earlier read cannot be matched by
                // UpdateROI.
                RoiByteData.Clear();
                if (CurValueA != null)
                {
                    using (var stream = new MemoryStream(CurValueA))
                    {
                        BinaryReader binaryReader = new BinaryReader(stream);
                        // Requires at least two unread bytes, enough for a type and index header.
                        // For example, in a 2-byte buffer the loop runs once, and a single
                        // trailing byte is never read.
                        while (stream.Position < CurValueA.Length - 1)
                        {
                            ROIType roiType = (ROIType)binaryReader.ReadByte();
                            byte roiIndex = binaryReader.ReadByte();
                            List<byte[]> bList = new List<byte[]>();
                            // The first record of a type creates its list. Later records of the
                            // same type append to that list, keeping their buffer order for
                            // UpdateROI.
                            if (!RoiByteData.ContainsKey(roiType))
                            {
                                RoiByteData.Add(roiType, bList);
                            }
                            else
                            {
                                bList = RoiByteData[roiType];
                            }
                            // A type byte with no case here consumes no payload, so the bytes
                            // after its header are read as the next record's header.
                            switch (roiType)
                            {
                                // These records are only a header. The type still gets an empty
                                // list in RoiByteData.
                                case ROIType.Avoid:
                                case ROIType.FullScreen: //全图可见不处理
                                    break;

                                case ROIType.Box: //矩形
                                    int boxSize = Marshal.SizeOf(typeof(ROIBox));
                                    byte[] boxBytes = binaryReader.ReadBytes(boxSize);

                                    bList.Add(boxBytes);
                                    break;

                                case ROIType.SectorRing: //圆环
                                    int ringSize = Marshal.SizeOf(typeof(ROISectorRing));
                                    byte[] ringBytes = binaryReader.ReadBytes(ringSize);

                                    bList.Add(ringBytes);
                                    break;

                                case ROIType.Polygon: //多边形
                                    // Peeks the UInt32 point count and then rewinds, so the count
                                    // stays inside the copied bytes. Each point is two 4-byte
                                    // floats, so 5 points give 5*8+4 = 44 bytes. This is the
                                    // layout GetPolygonStruct reads and the length UpdateROI
                                    // matches against.
                                    long pos = stream.Position;
                                    uint pointNum = binaryReader.ReadUInt32();
                                    stream.Position = pos;
                                    //计算剩余长度
                                    byte[] polygonBytes = binaryReader.ReadBytes((int)pointNum * 8 + 4);

                                    bList.Add(polygonBytes);
                                    break;

                                case ROIType.LineCaliper: //线卡尺
                                    int lineCaliperSize = Marshal.SizeOf(typeof(ROILineCaliper));
                                    byte[] lineCaliperBytes = binaryReader.ReadBytes(lineCaliperSize);

                                    bList.Add(lineCaliperBytes);
                                    break;

                                case ROIType.CircleCaliper: //圆卡尺
                                    int circleCaliperSize = Marshal.SizeOf(typeof(ROICircleCaliper));
                                    byte[] circleCaliperBytes = binaryReader.ReadBytes(circleCaliperSize);

                                    bList.Add(circleCaliperBytes);
                                    break;

                                case ROIType.Point: //点
                                    int pointNormalizeSize = Marshal.SizeOf(typeof(ROIPoint));
                                    byte[] pointBytes = binaryReader.ReadBytes(pointNormalizeSize);

                                    bList.Add(pointBytes);
                                    break;

                                case ROIType.Line: //线
                                    int lineNormalizeSize = Marshal.SizeOf(typeof(ROILine));
                                    byte[] lineBytes = binaryReader.ReadBytes(lineNormalizeSize);

                                    bList.Add(lineBytes);
                                    break;

                                case ROIType.CircleMes: //圆测量
                                    int circleMesSize = Marshal.SizeOf(typeof(ROICicleMes));
                                    byte[] circleMesBytes = binaryReader.ReadBytes(circleMesSize);

                                    bList.Add(circleMesBytes);

                                    break;

                                case ROIType.SectorCaliper: //扇形卡尺
                                    int sectorCaliperSize = Marshal.SizeOf(typeof(ROISectorCaliper));
                                    byte[] sectorCaliperBytes = binaryReader.ReadBytes(sectorCaliperSize);

                                    bList.Add(sectorCaliperBytes);
                                    break;
                                case ROIType.MatrixCircle: //环形卡尺
                                    int matrixCircleSize = Marshal.SizeOf(typeof(ROIMatrixCircle));
                                    byte[] matrixCircleBytes = binaryReader.ReadBytes(matrixCircleSize);

                                    bList.Add(matrixCircleBytes);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attached to every writable ROI's DataChangedCommand by InitRoi. Any edit to a ROI
        /// re-encodes the whole list and writes it, with an icon refresh.
        /// </summary>
        private void RoiParamChange(IROI roi)
        {
            SetValue(true);
        }

        protected void ClearRoi()
        {
            ////清除当前图片的roi
            NormalizeROIList.Clear();
        }

        /// <summary>
        /// InitRoi runs before Add, so the label index equals the count before this ROI is added.
        /// Any exception is logged, and if InitRoi throws, the ROI is not added.
        /// </summary>
        protected virtual void AddROI(IROI roiParameter)
        {
            try
            {
                InitRoi(roiParameter);
                NormalizeROIList.Add(roiParameter);
            }
            catch (Exception ex)
            {
                LogHelper.Error("Message:" + ex.Message + "StackTrace:" + ex.StackTrace);
            }
        }

        /// <summary>
        /// A null argument is ignored. Otherwise the ROI is marked selected and every other
        /// selecter under the root is deselected, so only one selecter shows a selection.
        /// </summary>
        internal void SelectROI(IROISelectable roi)
        {
            if (roi == null) return;
            roi.IsSelected = true;
            ClearOtherROIGroup();
        }

        /// <summary>
        /// Visits every selecter registered on the root except this one, clearing its CurROIData
        /// and deselecting each of its IROISelectable ROIs. ROIs of this selecter are left as they
        /// are.
        /// </summary>
        internal void ClearOtherROIGroup()
        {
            Root.ROISelecters.ForEach(delegate (IROISelecter item)
            {
                if (item == this)
                    return;
                item.CurROIData = null;
                foreach (IROISelectable roi in item.ROIList.OfType<IROISelectable>())
                {
                    roi.IsSelected = false;
                }
            });
        }

        /// <summary>
        /// Runs the base write, bypassing this class's access check and binary buffer path.
        /// </summary>
        public int BaseSetParamUnit()
        {
            return base.SetParamUnit();
        }

        /// <summary>
        /// Requires a "w" in AccessMode, case-insensitively. Otherwise it reports a failed set and
        /// returns -2. SetBinaryData returns 0 on success and -1 if writing throws.
        /// </summary>
        public override int SetParamUnit()
        {
            if (string.IsNullOrEmpty(AccessMode) || !AccessMode.ToLower().Contains("w"))
            {
                OnSetValueCompleted(false);
                return -2;
            }
            return SetBinaryData(CurValueA);
        }

        /// <summary>
        /// Writes straight to the parameter source, with no logging, item state change or
        /// completion callback. IGroupRunParamWithMultiParams.SetAllData uses it for silent
        /// restores.
        /// </summary>
        private void InnerSetValue(byte[] value)
        {
            ((IUserBytesData)ParamsSource)[ComName] = value;
        }

        /// <summary>
        /// Fills userStringData from the top AlgorithmTabRoot the first time it is needed.
        /// Completion callbacks fire on both success and failure, and MyItemState records which one
        /// happened.
        /// </summary>
        public int SetBinaryData(byte[] value)
        {
            try
            {
                if (userStringData == null)
                {
                    userStringData = (GetTopBaseNode() as AlgorithmTabRoot).UserStringData;
                }
                LogHelper.objLog.Info("ComName：" + ComName);
                MyItemState = ItemState.Normal;
                InnerSetValue(value);
                OnSetValueCompleted(true);
                return 0;
            }
            catch (Exception ex)
            {
                LogHelper.Error("设置参数：" + ComName + "失败：" + ex.Message);
                MyItemState = ItemState.Error;
                OnSetValueCompleted(false);
                return -1;
            }
        }

        /// <summary>
        /// Central write path, with order that matters. First the access check, then an optional
        /// icon refresh, then encoding the current list. If the encoded bytes equal PreValue, it
        /// returns early. Otherwise it stores the bytes, writes the image size, writes through
        /// SetParamUnit, saves the labels and runs PreExecuteRun. For example, two change
        /// notifications for the same geometry cause only one write and one pre-run.
        /// </summary>
        private void SetValue(bool needRefresh = true)
        {
            // Read-only selecters return here, so user edits are never encoded or written.
            if (string.IsNullOrEmpty(AccessMode) || !AccessMode.ToLower().Contains("w"))
            {
                return;
            }
            if (needRefresh)
            {
                SelectRoiIcon();
            }
            byte[] value = NormalizeReversParse();
            if (PreValue != null && PreValue.SequenceEqual(value))
            {
                return;
            }
            PreValue = value;
            CurValueA = value;
            // Passes the backing fields. If either is 0, SetImageSize falls back to the same
            // CurImageWidth and CurImageHeight values, so a zero size is written as is.
            if (needSetImageSize)
            {
                SetImageSize(curImageWidth, curImageHeight);
            }
            SetParamUnit();
            SetRoiSeq();
            PreExecuteRun();
        }

        protected int BaseGetParamUnit()
        {
            return base.GetParamUnit();
        }

        /// <summary>
        /// Requires an "r" in AccessMode, case-insensitively, and otherwise returns -2 after a
        /// failed-get callback.
        /// </summary>
        public override int GetParamUnit()
        {
            if (string.IsNullOrEmpty(AccessMode) || !AccessMode.ToLower().Contains("r"))
            {
                OnGetValueCompleted(false);
                return -2;
            }
            return GetBinaryData();
        }

        /// <summary>
        /// Reads the stored buffer into CurValueA. The OnGetValueCompleted override rebuilds
        /// NormalizeROIList on both outcomes, so after a failed read the list is rebuilt from the
        /// CurValueA already held.
        /// </summary>
        public int GetBinaryData()
        {
            try
            {
                if (userStringData == null)
                {
                    userStringData = (GetTopBaseNode() as AlgorithmTabRoot).UserStringData;
                }
                MyItemState = ItemState.Normal;
                CurValueA = ((IUserBytesData)ParamsSource)[ComName];
                LogHelper.objLog.Info("ComName：" + ComName);
                OnGetValueCompleted(true);
                return 0;
            }
            catch (Exception ex)
            {
                LogHelper.Error("获取参数：" + ComName + "失败：" + ex.Message);
                MyItemState = ItemState.Error;
                OnGetValueCompleted(false);
                return -1;
            }
        }

        #region 选择状态

        /// <summary>
        /// Tool flags for the drawing buttons. Each setter raises its own name only when the value
        /// changes, and DoRadioButton reads them to decide whether a requested shape stays chosen.
        /// </summary>
        public bool FullScreenA
        {
            get { return FullScreen; }
            set
            {
                if (FullScreen != value)
                {
                    FullScreen = value;
                    OnPropertyChanged("FullScreenA");
                }
            }
        }

        public bool BoxA
        {
            get { return Box; }
            set
            {
                if (Box != value)
                {
                    Box = value;
                    OnPropertyChanged("BoxA");
                }
            }
        }

        /// <summary>
        /// Reads and writes the Box field and raises "BoxA", so UroBoxA and BoxA always hold the
        /// same value.
        /// </summary>
        public bool UroBoxA
        {
            get { return Box; }
            set
            {
                if (Box != value)
                {
                    Box = value;
                    OnPropertyChanged("BoxA");
                }
            }
        }

        public bool DoubleBoxA
        {
            get { return DoubleBox; }
            set
            {
                if (DoubleBox != value)
                {
                    DoubleBox = value;
                    OnPropertyChanged("DoubleBoxA");
                }
            }
        }

        public bool QuadraBoxA
        {
            get { return QuadraBox; }
            set
            {
                if (QuadraBox != value)
                {
                    QuadraBox = value;
                    OnPropertyChanged("QuadraBoxA");
                }
            }
        }

        public bool SectorRingA
        {
            get { return SectorRing; }
            set
            {
                if (SectorRing != value)
                {
                    SectorRing = value;
                    OnPropertyChanged("SectorRingA");
                }
            }
        }

        public bool SectorRing2A
        {
            get { return SectorRing2; }
            set
            {
                if (SectorRing2 != value)
                {
                    SectorRing2 = value;
                    OnPropertyChanged("SectorRing2A");
                }
            }
        }

        public bool PolygonA
        {
            get { return Polygon; }
            set
            {
                if (Polygon != value)
                {
                    Polygon = value;
                    OnPropertyChanged("PolygonA");
                }
            }
        }

        public bool LineCaliperA
        {
            get { return LineCaliper; }
            set
            {
                if (LineCaliper != value)
                {
                    LineCaliper = value;
                    OnPropertyChanged("LineCaliperA");
                }
            }
        }

        public bool CircleCaliperA
        {
            get { return CircleCaliper; }
            set
            {
                if (CircleCaliper != value)
                {
                    CircleCaliper = value;
                    OnPropertyChanged("CircleCaliperA");
                }
            }
        }

        public bool PointA
        {
            get { return Point; }
            set
            {
                if (Point != value)
                {
                    Point = value;
                    OnPropertyChanged("PointA");
                }
            }
        }

        public bool LineA
        {
            get { return Line; }
            set
            {
                if (Line != value)
                {
                    Line = value;
                    OnPropertyChanged("LineA");
                }
            }
        }

        public bool CircleMesA
        {
            get { return CircleMes; }
            set
            {
                if (CircleMes != value)
                {
                    CircleMes = value;
                    OnPropertyChanged("CircleMesA");
                }
            }
        }

        public bool SectorA
        {
            get { return Sector; }
            set
            {
                if (Sector != value)
                {
                    Sector = value;
                    OnPropertyChanged("SectorA");
                }
            }
        }

        public bool OverSectorA
        {
            get { return OverSector; }
            set
            {
                if (OverSector != value)
                {
                    OverSector = value;
                    OnPropertyChanged("OverSectorA");
                }
            }
        }

        public bool SectorCaliperA
        {
            get { return SectorCaliper; }
            set
            {
                if (SectorCaliper != value)
                {
                    SectorCaliper = value;
                    OnPropertyChanged("SectorCaliperA");
                }
            }
        }

        public bool MatrixCircleA
        {
            get { return MatrixCircle; }
            set
            {
                if (MatrixCircle != value)
                {
                    MatrixCircle = value;
                    OnPropertyChanged("MatrixCircleA");
                }
            }
        }

        #endregion 选择状态

        #region 图标状态

        /// <summary>
        /// Icon flags for the current ROI's shape. The setters that count toward IsHaveData also
        /// raise IsHaveData when they change.
        /// </summary>
        public bool FullScreen_ModuleEnableA
        {
            get { return FullScreen_ModuleEnable; }
            set
            {
                if (FullScreen_ModuleEnable != value)
                {
                    FullScreen_ModuleEnable = value;
                    OnPropertyChanged("FullScreen_ModuleEnableA");
                }
            }
        }

        /// <summary>
        /// Virtual, so derived selecters can change how this icon state is stored or announced.
        /// </summary>
        public virtual bool UroBoxEnable_ModuleEnableA
        {
            get { return UroBox_ModuleEnable; }
            set
            {
                if (UroBox_ModuleEnable != value)
                {
                    UroBox_ModuleEnable = value;
                    OnPropertyChanged("UroBoxEnable_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        public virtual bool BoxEnable_ModuleEnableA
        {
            get { return Box_ModuleEnable; }
            set
            {
                if (Box_ModuleEnable != value)
                {
                    Box_ModuleEnable = value;
                    OnPropertyChanged("BoxEnable_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        public bool DoubleBoxEnable_ModuleEnableA
        {
            get { return DoubleBox_ModuleEnable; }
            set
            {
                if (DoubleBox_ModuleEnable != value)
                {
                    DoubleBox_ModuleEnable = value;
                    OnPropertyChanged("DoubleBoxEnable_ModuleEnableA");
                }
            }
        }

        public bool QuadraBoxEnable_ModuleEnableA
        {
            get { return QuadraBox_ModuleEnable; }
            set
            {
                if (QuadraBox_ModuleEnable != value)
                {
                    QuadraBox_ModuleEnable = value;
                    OnPropertyChanged("QuadraBoxEnable_ModuleEnableA");
                }
            }
        }

        public virtual bool SectorRingEnable_ModuleEnableA
        {
            get { return SectorRing_ModuleEnable; }
            set
            {
                if (SectorRing_ModuleEnable != value)
                {
                    SectorRing_ModuleEnable = value;
                    OnPropertyChanged("SectorRingEnable_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        public bool SectorRing2Enable_ModuleEnableA
        {
            get { return SectorRing2_ModuleEnable; }
            set
            {
                if (SectorRing2_ModuleEnable != value)
                {
                    SectorRing2_ModuleEnable = value;
                    OnPropertyChanged("SectorRing2Enable_ModuleEnableA");
                }
            }
        }

        public virtual bool PolygonEnable_ModuleEnableA
        {
            get { return Polygon_ModuleEnable; }
            set
            {
                if (Polygon_ModuleEnable != value)
                {
                    Polygon_ModuleEnable = value;
                    OnPropertyChanged("PolygonEnable_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        public virtual bool LineCaliper_ModuleEnableA
        {
            get { return LineCaliper_ModuleEnable; }
            set
            {
                if (LineCaliper_ModuleEnable != value)
                {
                    LineCaliper_ModuleEnable = value;
                    OnPropertyChanged("LineCaliper_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        public virtual bool CircleCaliper_ModuleEnableA
        {
            get { return CircleCaliper_ModuleEnable; }
            set
            {
                if (CircleCaliper_ModuleEnable != value)
                {
                    CircleCaliper_ModuleEnable = value;
                    OnPropertyChanged("CircleCaliper_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        public virtual bool Point_ModuleEnableA
        {
            get { return Point_ModuleEnable; }
            set
            {
                if (Point_ModuleEnable != value)
                {
                    Point_ModuleEnable = value;
                    OnPropertyChanged("Point_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        public virtual bool Line_ModuleEnableA
        {
            get { return Line_ModuleEnable; }
            set
            {
                if (Line_ModuleEnable != value)
                {
                    Line_ModuleEnable = value;
                    OnPropertyChanged("Line_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        public virtual bool CircleMes_ModuleEnableA
        {
            get { return CircleMes_ModuleEnable; }
            set
            {
                if (CircleMes_ModuleEnable != value)
                {
                    CircleMes_ModuleEnable = value;
                    OnPropertyChanged("CircleMes_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        public virtual bool SectorEnable_ModuleEnableA
        {
            get { return Sector_ModuleEnable; }
            set
            {
                if (Sector_ModuleEnable != value)
                {
                    Sector_ModuleEnable = value;
                    OnPropertyChanged("SectorEnable_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        public virtual bool OverSector_ModuleEnableA
        {
            get { return OverSector_ModuleEnable; }
            set
            {
                if (OverSector_ModuleEnable != value)
                {
                    OverSector_ModuleEnable = value;
                    OnPropertyChanged("OverSector_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        public virtual bool SectorCaliper_ModuleEnableA
        {
            get { return SectorCaliper_ModuleEnable; }
            set
            {
                if (SectorCaliper_ModuleEnable != value)
                {
                    SectorCaliper_ModuleEnable = value;
                    OnPropertyChanged("SectorCaliper_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        public virtual bool MatrixCircle_ModuleEnableA
        {
            get { return MatrixCircle_ModuleEnable; }
            set
            {
                if (MatrixCircle_ModuleEnable != value)
                {
                    MatrixCircle_ModuleEnable = value;
                    OnPropertyChanged("MatrixCircle_ModuleEnableA");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        #endregion 图标状态

        /// <summary>
        /// Turns off every icon flag. Each setter raises a notification only for flags that were
        /// on.
        /// </summary>
        private void ClearSelected()
        {
            FullScreen_ModuleEnableA = false;
            BoxEnable_ModuleEnableA = false;
            UroBoxEnable_ModuleEnableA = false;
            DoubleBoxEnable_ModuleEnableA = false;
            QuadraBoxEnable_ModuleEnableA = false;
            SectorRingEnable_ModuleEnableA = false;
            SectorRing2Enable_ModuleEnableA = false;
            PolygonEnable_ModuleEnableA = false;
            LineCaliper_ModuleEnableA = false;
            CircleCaliper_ModuleEnableA = false;
            Point_ModuleEnableA = false;
            Line_ModuleEnableA = false;
            CircleMes_ModuleEnableA = false;
            SectorEnable_ModuleEnableA = false;
            OverSector_ModuleEnableA = false;
            SectorCaliper_ModuleEnableA = false;
            MatrixCircle_ModuleEnableA = false;
        }

        /// <summary>
        /// Turns off every tool flag. ValueChangedCmdExecute also calls this on all other
        /// selecters, so pressing a tool in one selecter clears the tools of the rest.
        /// </summary>
        public virtual void SelectNone()
        {
            FullScreenA = false;
            BoxA = false;
            UroBoxA = false;
            DoubleBoxA = false;
            QuadraBoxA = false;
            SectorRingA = false;
            SectorA = false;
            OverSectorA = false;
            SectorRing2A = false;
            PolygonA = false;
            LineCaliperA = false;
            CircleCaliperA = false;
            PointA = false;
            LineA = false;
            CircleMesA = false;
            SectorCaliperA = false;
            MatrixCircleA = false;
        }

        [NonSerialized]
        private DelegateCommand<object> _AddROICommand = null;

        /// <summary>
        /// Created lazily. It is executed with the newly drawn or pasted ROI as the parameter.
        /// </summary>
        public ICommand AddROICommand
        {
            get { return _AddROICommand ?? (_AddROICommand = new DelegateCommand<object>(AddROICommandExecute)); }
        }

        /// <summary>
        /// Records the new ROI, selects it so no other selecter keeps a selection, and then sets
        /// the icon from the last ROI in the list. ClearOldROI inside NormalizeRoiAdd finds the ROI
        /// by IndexOf, so it is expected to be in NormalizeROIList already.
        /// </summary>
        protected virtual void AddROICommandExecute(object roi)
        {
            NormalizeRoiAdd(roi as IROI);
            SelectROI(roi as IROISelectable);
            NormalizeSelectRoiIcon();
        }

        /// <summary>
        /// Encodes ROIs into the buffer format, defaulting to NormalizeROIList. Each model goes
        /// through the matching RoiParamExtern overload, and the results are concatenated in list
        /// order. Entries of unrecognised model types add nothing. An input list with no entries
        /// gets a single two-byte record instead.
        /// </summary>
        private byte[] NormalizeReversParse(IList<IROI> roiInputs = null)
        {
            if (roiInputs == null)
            {
                roiInputs = NormalizeROIList;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter br = new BinaryWriter(stream);
                foreach (IROI roi in roiInputs.OfType<IROI>())
                {
                    byte[] value;
                    if (roi is RectROIModel rectROIModel) //矩形
                    {
                        // MatrixCircleROIModel objects also pass the RectROIModel test above, so
                        // they are separated here to reach their own overload.
                        if (roi is MatrixCircleROIModel mROI)
                        {
                            value = RoiParamExtern.GetNormalizeParseBytes(mROI);
                        }
                        else
                        {
                            value = RoiParamExtern.GetNormalizeParseBytes(rectROIModel);
                            
                        }
                    }
                    else if (roi is CircleROIModel circleROIModel) //圆环
                    {
                        value = RoiParamExtern.GetNormalizeParseBytes(circleROIModel);
                    }
                    else if (roi is OverSectorROIModel overSectorRoi)//全圆优先扇形
                    {
                        value = RoiParamExtern.GetNormalizeParseBytes(overSectorRoi);
                    }
                    else if (roi is SectorROIModel sectorROIModel) //扇形
                    {
                        value = RoiParamExtern.GetNormalizeParseBytes(sectorROIModel);
                    }
                    else if (roi is PolygonROIModel polygonROIModel)//多边形
                    {
                        value = RoiParamExtern.GetNormalizeParseBytes(polygonROIModel);
                    }
                    else if (roi is CircleCaliperROIModel circleCaliperROIModel)//圆卡尺
                    {
                        value = RoiParamExtern.GetNormalizeParseBytes(circleCaliperROIModel);
                    }
                    else if (roi is LineCaliperROIModel lineCaliperROIModel)//线卡尺
                    {
                        value = RoiParamExtern.GetNormalizeParseBytes(lineCaliperROIModel);
                    }
                    else if (roi is SectorCaliperROIModel sectorCaliperROIModel)//扇形卡尺
                    {
                        value = RoiParamExtern.GetNormalizeParseBytes(sectorCaliperROIModel);
                    }
                    else if (roi is PointROIModel pointROIModel)//点
                    {
                        value = RoiParamExtern.GetNormalizeParseBytes(pointROIModel);
                    }
                    else if (roi is LineROIModel lineROIModel)//线
                    {
                        value = RoiParamExtern.GetNormalizeParseBytes(lineROIModel);
                    }
                    else if (roi is CircleMesROIModel circleMeasureROIModel)//圆测量
                    {
                        value = RoiParamExtern.GetNormalizeParseBytes(circleMeasureROIModel);
                    }
                    else
                    {
                        value = new byte[0];
                    }

                    // Empty results, from unknown types or conversions that return nothing, add no
                    // bytes at all.
                    if (value.Length == 0)
                    {
                        continue;
                    }
                    br.Write(value);
                }
                // Tests the input count, not the bytes written. A non-empty list whose entries all
                // encoded to nothing therefore yields an empty buffer, not the two-byte record.
                if (roiInputs.Count < 1)//全图可见
                {
                    // Both branches write a header with no payload and differ only in the type
                    // byte. The parsers treat these records as meaning no shapes.
                    if (SelectType==ROIUseType.AVOID)
                    {
                        br.Write((byte)0x00);
                        br.Write((byte)0x00);
                    }
                    else
                    {
                        br.Write((byte)0x01);
                        br.Write((byte)0x00);
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The platform's IsModified flag decides whether the icons are refreshed before the write.
        /// </summary>
        protected void PlatDataChanged(IDecorateFormDataChanged data)
        {
            SetValue(data.IsModified);
        }

        /// <summary>
        /// Writes to the module tag object returned by GetModuleTagInfo rather than to
        /// ParamsSource, and also stores the given image size and the labels. It does not touch
        /// CurValueA or PreValue and fires no completion callback. Exceptions are rethrown
        /// unchanged to the caller.
        /// </summary>
        void IGetROI.SetRoiList(int imageWidth, int imageHeight, List<IROI> roiInputs)
        {
            try
            {
                var parentNode = GetModuleTagInfo();
                byte[] value = NormalizeReversParse(roiInputs);
                SetImageSize(imageWidth, imageHeight);
                ((IUserBytesData)parentNode)[ComName] = value;
                SetRoiSeq(roiInputs);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Decodes the stored buffer at the caller's pixel size into the caller's list. Because
        /// roiResults is not null, NormalizeROIList is neither cleared nor extended.
        /// </summary>
        void IGetROI.GetRoiList(int imageWidth, int imageHeight, List<IROI> roiResults)
        {
            try
            {
                var parentNode = GetModuleTagInfo();
                byte[] buffer = ((IUserBytesData)parentNode)[ComName];
                ParseRoiProtocol(buffer, imageWidth, imageHeight, roiResults);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Decodes a buffer, defaulting to CurValueA, into pixel-space ROIs. With no result list,
        /// the ROIs go into this selecter's list through AddROI. Otherwise they are appended to
        /// roiResults. Unlike NormalizeParseRoiProtocol, it keeps reading after a no-shape record.
        /// </summary>
        private void ParseRoiProtocol(byte[] roiBuffer = null, int imageWidth = 0, int imageHeight = 0, List<IROI> roiResults = null)
        {
            if (roiBuffer == null)
            {
                roiBuffer = CurValueA;
            }
            if (roiBuffer != null)
            {
                IROI outputIroi = null;
                // Buffers longer than 22 bytes turn this off. Box records use the sequence form
                // only when this is on and ROISelection names SeqBox.
                bool isSeq = true;
                if (roiBuffer.Length > 22)
                {
                    isSeq = false;
                }
                using (MemoryStream stream = new MemoryStream(roiBuffer))
                {
                    BinaryReader binaryReader = new BinaryReader(stream);
                    while (stream.Position < roiBuffer.Length - 1)
                    {
                        //1个字节类型 + 1个字节索引 + 自身长度字节
                        byte roiType = binaryReader.ReadByte();
                        // Of all the shapes, only Box and SectorRing receive this index when
                        // converted.
                        byte roiIndex = binaryReader.ReadByte();
                        switch ((ROIType)roiType)
                        {
                            case ROIType.Avoid:
                            case ROIType.FullScreen: //全图可见不处理
                                // Only when filling the selecter's own list: a no-shape record
                                // clears ROIs that are already shown.
                                if (roiResults == null && ROIList.Count > 0)
                                {
                                    ClearRoi(); //清除上一次的结果
                                }
                                break;

                            case ROIType.Box: //矩形
                                int boxSize = Marshal.SizeOf(typeof(ROIBox));
                                byte[] boxBytes = binaryReader.ReadBytes(boxSize);
                                ROIBox boxInfo = ExternalCallHelper.BytesToStruct<ROIBox>(boxBytes, 0, boxBytes.Length);
                                // The ROISelection substrings decide whether a box becomes a
                                // line-rectangle or a sequence-rectangle. Both checks need
                                // ROISelection to be non-null.
                                outputIroi = boxInfo.GetIROI(roiIndex, imageWidth, imageHeight, ROISelectionA.Contains(RoiType.LineBox.ToString()), isSeq && ROISelectionA.Contains(RoiType.SeqBox.ToString()));
                                if (roiResults == null)
                                {
                                    AddROI(outputIroi);
                                }
                                else
                                {
                                    roiResults.Add(outputIroi);
                                }
                                break;

                            case ROIType.SectorRing: //圆环
                                int ringSize = Marshal.SizeOf(typeof(ROISectorRing));
                                byte[] ringBytes = binaryReader.ReadBytes(ringSize);
                                ROISectorRing ringInfo = ExternalCallHelper.BytesToStruct<ROISectorRing>(ringBytes, 0, ringBytes.Length);
                                outputIroi = ringInfo.GetIROI(imageWidth, imageHeight, roiIndex);
                                if (roiResults == null)
                                {
                                    AddROI(outputIroi);
                                }
                                else
                                {
                                    roiResults.Add(outputIroi);
                                }
                                break;

                            case ROIType.Polygon: //多边形
                                // Same peek-and-rewind as in GetStructBytes, so the polygon slice
                                // starts with its own point count.
                                long pos = stream.Position;
                                uint pointNum = binaryReader.ReadUInt32();
                                stream.Position = pos;
                                //计算剩余长度
                                byte[] polygonBytes = binaryReader.ReadBytes((int)pointNum * 8 + 4);
                                var polygonInfo = GetPolygonStruct(polygonBytes);
                                outputIroi = polygonInfo.GetIROI(this, imageWidth, imageHeight);
                                if (roiResults == null)
                                {
                                    AddROI(outputIroi);
                                }
                                else
                                {
                                    roiResults.Add(outputIroi);
                                }
                                break;

                            case ROIType.LineCaliper: //线卡尺
                                int lineCaliperSize = Marshal.SizeOf(typeof(ROILineCaliper));
                                byte[] lineCaliperBytes = binaryReader.ReadBytes(lineCaliperSize);
                                ROILineCaliper lineCaliperInfo = ExternalCallHelper.BytesToStruct<ROILineCaliper>(lineCaliperBytes, 0, lineCaliperBytes.Length);
                                outputIroi = lineCaliperInfo.GetIROI(imageWidth, imageHeight);
                                if (roiResults == null)
                                {
                                    AddROI(outputIroi);
                                }
                                else
                                {
                                    roiResults.Add(outputIroi);
                                }
                                break;

                            case ROIType.CircleCaliper: //圆卡尺
                                int circleCaliperSize = Marshal.SizeOf(typeof(ROICircleCaliper));
                                byte[] circleCaliperBytes = binaryReader.ReadBytes(circleCaliperSize);
                                var circleCaliperInfo = ExternalCallHelper.BytesToStruct<ROICircleCaliper>(circleCaliperBytes, 0, circleCaliperBytes.Length);
                                outputIroi = circleCaliperInfo.GetIROI(imageWidth, imageHeight);
                                if (roiResults == null)
                                {
                                    AddROI(outputIroi);
                                }
                                else
                                {
                                    roiResults.Add(outputIroi);
                                }
                                break;

                            case ROIType.SectorCaliper: //扇形卡尺
                                int sectorCaliperSize = Marshal.SizeOf(typeof(ROISectorCaliper));
                                byte[] sectorCaliperBytes = binaryReader.ReadBytes(sectorCaliperSize);
                                var sectorCaliperInfo = ExternalCallHelper.BytesToStruct<ROISectorCaliper>(sectorCaliperBytes, 0, sectorCaliperBytes.Length);
                                outputIroi = sectorCaliperInfo.GetIROI(imageWidth, imageHeight);
                                if (roiResults == null)
                                {
                                    AddROI(outputIroi);
                                }
                                else
                                {
                                    roiResults.Add(outputIroi);
                                }
                                break;


                            case ROIType.Point: //点
                                int pointNormalizeSize = Marshal.SizeOf(typeof(ROIPoint));
                                byte[] pointBytes = binaryReader.ReadBytes(pointNormalizeSize);
                                var pointInfo = ExternalCallHelper.BytesToStruct<ROIPoint>(pointBytes, 0, pointBytes.Length);
                                outputIroi = pointInfo.GetIROI(imageWidth, imageHeight);
                                if (roiResults == null)
                                {
                                    AddROI(outputIroi);
                                }
                                else
                                {
                                    roiResults.Add(outputIroi);
                                }
                                break;

                            case ROIType.Line: //线
                                int lineNormalizeSize = Marshal.SizeOf(typeof(ROILine));
                                byte[] lineBytes = binaryReader.ReadBytes(lineNormalizeSize);
                                var lineInfo = ExternalCallHelper.BytesToStruct<ROILine>(lineBytes, 0, lineBytes.Length);
                                outputIroi = lineInfo.GetIROI(imageWidth, imageHeight);
                                if (roiResults == null)
                                {
                                    AddROI(outputIroi);
                                }
                                else
                                {
                                    roiResults.Add(outputIroi);
                                }
                                break;

                            case ROIType.CircleMes: //圆测量
                                int circleMesSize = Marshal.SizeOf(typeof(ROICicleMes));
                                byte[] circleMesBytes = binaryReader.ReadBytes(circleMesSize);
                                var circleMesInfo = ExternalCallHelper.BytesToStruct<ROICicleMes>(circleMesBytes, 0, circleMesBytes.Length);
                                outputIroi = circleMesInfo.GetIROI(imageWidth, imageHeight);
                                if (roiResults == null)
                                {
                                    AddROI(outputIroi);
                                }
                                else
                                {
                                    roiResults.Add(outputIroi);
                                }

                                break;

                            case ROIType.MatrixCircle:
                                int matrixCircleSize = Marshal.SizeOf(typeof(ROIMatrixCircle));
                                byte[] matrixCircleBytes = binaryReader.ReadBytes(matrixCircleSize);
                                var matrixCircleInfo = ExternalCallHelper.BytesToStruct<ROIMatrixCircle>(matrixCircleBytes, 0, matrixCircleBytes.Length);
                                outputIroi = matrixCircleInfo.GetIROI(imageWidth, imageHeight);
                                if (roiResults == null)
                                {
                                    AddROI(outputIroi);
                                }
                                else
                                {
                                    roiResults.Add(outputIroi);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the polygon layout: a UInt32 count, then that many X,Y pairs of 4-byte floats,
        /// little-endian as BinaryReader reads them. For example, 2 points take 4+16 = 20 bytes.
        /// </summary>
        private ROIPolygon GetPolygonStruct(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (BinaryReader binaryReader = new BinaryReader(stream))
                {
                    uint pointNum = binaryReader.ReadUInt32();
                    ROIPolygon polygonInfo = new ROIPolygon(pointNum);
                    for (int i = 0; i < pointNum; i++)
                    {
                        float x = binaryReader.ReadSingle();
                        float y = binaryReader.ReadSingle();
                        polygonInfo.Points[i] = new FloatPoint
                        {
                            X = x,
                            Y = y,
                        };
                    }
                    return polygonInfo;
                }
            }
        }

        /// <summary>
        /// Picks the icon from the last ROI in the list, whether or not it is selected. An empty
        /// list lights only the full-image icon.
        /// </summary>
        private void NormalizeSelectRoiIcon()
        {
            ClearSelected();
            if (NormalizeROIList.Count < 1)
            {
                FullScreen_ModuleEnableA = true;
            }
            else
            {
                var topRoi = NormalizeROIList.Last(); //获取最后一个roi
                if (topRoi != null)
                {
                    SelectRoiIcon(topRoi);
                }
            }
        }
        /// <summary>
        /// Prefers the last selected ROI. If none is selected and UseType is not ONLY_AVOID, it
        /// falls back to the last ROI. Under ONLY_AVOID with nothing selected, every icon stays
        /// off.
        /// </summary>
        private void SelectRoiIcon()
        {
            ClearSelected();
            if (ROIList.Count < 1)//全图
            {
                FullScreen_ModuleEnableA = true;
            }
            else
            {
                var topRoi = ROIList.OfType<IROISelectable>().LastOrDefault(p => p.IsSelected) as IROI; //是否存在选中
                if (topRoi == null && UseType != ROIUseType.ONLY_AVOID)
                {
                    topRoi = ROIList.LastOrDefault();
                }
                if (topRoi != null)
                {
                    SelectRoiIcon(topRoi);
                }
            }
        }

        /// <summary>
        /// Substring test on ROISelection, which must not be null here.
        /// </summary>
        private bool IsDoubleBox
        {
            get { return ROISelection.Contains("DoubleBox"); }
        }

        /// <summary>
        /// Test order matters. The fisheye rectangle is checked before the general rectangle
        /// interfaces. A rectangle shows the double-box icon only when ROISelection contains
        /// "DoubleBox" and the list holds exactly two ROIs. Matrix circles are told apart inside
        /// the rectangle branch. Over-sectors are told apart inside the sector branch. A ROI
        /// matching none of these interfaces lights no icon.
        /// </summary>
        private void SelectRoiIcon(IROI roi)
        {
            Type type = roi.GetType();
            if (roi is IUroRectROI)
            {
                UroBoxEnable_ModuleEnableA = true;//鱼眼矩形
            }
            else if (roi is IRectROI || roi is ILineRectROI || roi is ISeqRectROI)
            {
                if (IsDoubleBox && ROIList.Count == 2)
                {
                    DoubleBoxEnable_ModuleEnableA = true;
                }
                else
                {
                    if (roi is IMatrixCircleROI)
                    {
                        MatrixCircle_ModuleEnableA = true;
                    }
                    else
                    {
                        BoxEnable_ModuleEnableA = true;
                    }
                }
            }
            else if (roi is ICircleROI)
            {
                SectorRingEnable_ModuleEnableA = true;
            }
            else if (roi is ISectorROI)
            {
                if (roi is IOverSectorROI)
                {
                    OverSector_ModuleEnableA = true;
                }
                else
                {
                    SectorEnable_ModuleEnableA = true;
                }
            }
            else if (roi is IPolygonROI)
            {
                PolygonEnable_ModuleEnableA = true;
            }
            else if (roi is ICircleCaliperROI)
            {
                CircleCaliper_ModuleEnableA = true;
            }
            else if (roi is ILineCaliperROI)
            {
                LineCaliper_ModuleEnableA = true;
            }
            else if (roi is ISectorCaliperROI)
            {
                SectorCaliper_ModuleEnableA = true;
            }
            else if (roi is IPointROI)
            {
                Point_ModuleEnableA = true;
            }
            else if (roi is ILineROI)
            {
                Line_ModuleEnableA = true;
            }
            else if (roi is ICircleMesROI)
            {
                CircleMes_ModuleEnableA = true;
            }
        }

        /// <summary>
        /// Model type the view should create for the next drawing. GetRoiModelType sets it, and
        /// null means there is nothing to draw.
        /// </summary>
        private Type _DrawROIType = null;
        public Type DrawROIType
        {
            get { return this._DrawROIType; }
            set
            {
                if (this._DrawROIType != value)
                {
                    this._DrawROIType = value;
                    this.OnPropertyChanged("DrawROIType");
                }
            }
        }

        /// <summary>
        /// Entering draw mode turns it off in every other selecter under the top root and makes
        /// this selecter root.SelectedROI. Leaving draw mode clears root.SelectedROI only when it
        /// still points here, so leaving cannot take the slot from another selecter.
        /// </summary>
        private bool _IsStateForDrawROI = false;
        public bool IsStateForDrawROI
        {
            get { return this._IsStateForDrawROI; }
            set
            {
                if (this._IsStateForDrawROI != value)
                {
                    this._IsStateForDrawROI = value;
                    OnPropertyChanged("IsStateForDrawROI");

                    var root = (GetTopBaseNode() as AlgorithmTabRoot);
                    if (root != null)
                    {
                        if (value)
                        {
                            root.ROISelecters.ForEach(delegate (IROISelecter item)
                            {
                                if (item == this)
                                    return;
                                item.IsStateForDrawROI = false;
                            });
                            //设置当前的激活
                            root.SelectedROI = this;
                        }
                        else
                        {
                            if (root.SelectedROI == this)
                            {
                                root.SelectedROI = null;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Created lazily. The tool buttons execute it with a RoiType.
        /// </summary>
        public System.Windows.Input.ICommand ValueChangedCommand
        {
            get
            {
                if (this._ValueChangedCommand == null)
                    _ValueChangedCommand = new DelegateCommand<object>(ValueChangedCmdExecute);
                return this._ValueChangedCommand;
            }
        }

        /// <summary>
        /// Handles a tool button. It clears the tool flags of every other selecter, then, unless
        /// isCustom is set, lets DoRadioButton turn a switched-off tool into Default. FullScreen
        /// clears the ROIs and writes. Otherwise the ROI limit is checked. DoubleBox writes a fixed
        /// buffer through SetDefault. Every other type enters draw mode with the matching model,
        /// and Default maps to null and leaves draw mode.
        /// </summary>
        protected virtual void ValueChangedCmdExecute(object type)
        {
            var root = (GetTopBaseNode() as AlgorithmTabRoot);
            if (root != null)
            {
                foreach (IROISelecter item in root.ROISelecters)
                {
                    if (item == this)
                        continue;
                    item.SelectNone();
                }
            }
            if (type is RoiType roiType)
            {
                if (!isCustom)
                {
                    DoRadioButton(ref roiType);
                }
                if (roiType == RoiType.FullScreen)
                {
                    SelectFullScreen();
                }
                else
                {
                    // With the default RoiMaxNum of 8, choosing any shape while 8 ROIs exist is
                    // refused: the tool flags are cleared and a warning is shown.
                    if (ROIList.Count >= RoiMaxNum)
                    {
                        SelectNone();
                        VM.Controls.DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_ParamSet"), AppLocalizationService.GetLang("Lang_RoiMaxNumLimit"), MessageIcons.Warning, false);
                    }
                    else
                    {
                        if (roiType == RoiType.DoubleBox)
                        {
                            SetDefault();
                        }
                        else
                        {
                            DrawROIType = GetRoiModelType(roiType);
                            IsStateForDrawROI = DrawROIType != null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Programmatic entry point. Setting isCustom makes ValueChangedCmdExecute skip the
        /// tool-flag check, so the requested type is drawn even when no button is set.
        /// </summary>
        public void DrawROI(RoiType type)
        {
            isCustom = true;
            ValueChangedCmdExecute(type);
        }


        public void UpateUseType()
        {
            UseType = SelectType;
        }

        /// <summary>
        /// Maps a tool type to the normalized model class the view should create. Polygons use the
        /// mask model when SelectType is AVOID. Types without a case here, such as DoubleBox,
        /// QuadraBox or Default, give null, which means nothing is drawn.
        /// </summary>
        protected Type GetRoiModelType(RoiType roiType)
        {
            switch (roiType)
            {
                case RoiType.Box:
                    return typeof(NormalizedRectROIModel);
                case RoiType.SectorRing:
                    return typeof(NormalizedCircleROIModel);
                case RoiType.Polygon:
                    if (SelectType == ROIUseType.AVOID)
                    {
                        return typeof(NormalizedPolygonMaskROIModel);
                    }
                    return typeof(NormalizedPolygonROIModel);
                case RoiType.Sector:
                    return typeof(NormalizedSectorROIModel);
                case RoiType.CircleCaliper:
                    return typeof(NormalizedCircleCaliperROIModel);
                case RoiType.LineCaliper:
                    return typeof(NormalizedLineCaliperROIModel);
                case RoiType.SectorCaliper:
                    return typeof(NormalizedSectorCaliperROIModel);
                case RoiType.Point:
                    return typeof(NormalizedPointROIModel);
                case RoiType.Line:
                    return typeof(NormalizedLineROIModel);
                case RoiType.CircleMes:
                    return typeof(NormalizedCircleMesROIModel);
                case RoiType.LineBox:
                    return typeof(NormalizedLineRectROIModel);
                case RoiType.SeqBox:
                    return typeof(NormalizedSeqRectROIModel);
                case RoiType.UroBox:
                    return typeof(NormalizedUroRectROIModel);
                case RoiType.OverSector:
                    return typeof(NormalizedOverSectorROIModel);
                case RoiType.MatrixCircle:
                    return typeof(NormalizedMatrixCircleROIModel);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads the tool flag for the requested type. When the flag is set, all tools are cleared
        /// and that one is set again, so it ends up the only one set. When it is not set, roiType
        /// becomes Default through the ref parameter, and the caller then leaves draw mode.
        /// FullScreen is always selected. Box, LineBox and SeqBox all share BoxA. Types without a
        /// case pass through unchanged.
        /// </summary>
        protected void DoRadioButton(ref RoiType roiType)
        {
            switch (roiType)
            {
                case RoiType.FullScreen:
                    SelectNone();
                    FullScreenA = true;
                    break;

                case RoiType.CircleCaliper:
                    if (CircleCaliperA)
                    {
                        SelectNone();
                        CircleCaliperA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;

                case RoiType.LineCaliper:
                    if (LineCaliperA)
                    {
                        SelectNone();
                        LineCaliperA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;

                case RoiType.DoubleBox:
                    if (DoubleBoxA)
                    {
                        SelectNone();
                        DoubleBoxA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;

                case RoiType.QuadraBox:
                    if (QuadraBoxA)
                    {
                        SelectNone();
                        QuadraBoxA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;

                case RoiType.Box:
                case RoiType.LineBox:
                case RoiType.SeqBox:
                    if (BoxA)
                    {
                        SelectNone();
                        BoxA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;

                case RoiType.SectorRing:
                    if (SectorRingA)
                    {
                        SelectNone();
                        SectorRingA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;

                case RoiType.Sector:
                    if (SectorA)
                    {
                        SelectNone();
                        SectorA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;

                case RoiType.Polygon:
                    if (PolygonA)
                    {
                        SelectNone();
                        PolygonA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;

                case RoiType.Point:
                    if (PointA)
                    {
                        SelectNone();
                        PointA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;
                case RoiType.Line:
                    if (LineA)
                    {
                        SelectNone();
                        LineA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;
                case RoiType.CircleMes:
                    if (CircleMesA)
                    {
                        SelectNone();
                        CircleMesA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;


                case RoiType.SectorCaliper:
                    if (SectorCaliperA)
                    {
                        SelectNone();
                        SectorCaliperA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;
                case RoiType.UroBox:
                    if (UroBoxA)
                    {
                        SelectNone();
                        UroBoxA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;
                case RoiType.OverSector:
                    if (OverSectorA)
                    {
                        SelectNone();
                        OverSectorA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;
                case RoiType.MatrixCircle:
                    if (MatrixCircleA)
                    {
                        SelectNone();
                        MatrixCircleA = true;
                    }
                    else
                    {
                        roiType = RoiType.Default;
                    }
                    break;

            }
        }

        /// <summary>
        /// Clears the list, leaves drawing mode and writes. The empty list encodes as the two-byte
        /// no-shape record.
        /// </summary>
        private void SelectFullScreen()//全图可见
        {
            ClearRoi();
            StopDrawROI();//不绘制roi
            SetValue(true);
        }

        /// <summary>
        /// Maps a ROI's RoiType string to the buffer record type used by UpdateROI. Several names
        /// share one record type: SeqRect, LineRect and Rect become Box, OverSector, Sector and
        /// Circle become SectorRing, and PolygonMask and Polygon become Polygon. Any other string
        /// gives Default.
        /// </summary>
        protected ROIType GetRoiType(string roiType)
        {
            var GetType = ROIType.Default;
            switch (roiType)
            {
                case "CircleCaliper":
                    GetType = ROIType.CircleCaliper;
                    break;

                case "LineCaliper":
                    GetType = ROIType.LineCaliper;
                    break;

                case "SeqRect":
                case "LineRect":
                case "Rect":
                    GetType = ROIType.Box;
                    break;

                case "OverSector":
                case "Sector":
                case "Circle":
                    GetType = ROIType.SectorRing;
                    break;

                case "PolygonMask":
                case "Polygon":
                    GetType = ROIType.Polygon;
                    break;

                case "Point":
                    GetType = ROIType.Point;
                    break;

                case "Line":
                    GetType = ROIType.Line;
                    break;
                case "CircleMes":
                    GetType = ROIType.CircleMes;
                    break;
                case "SectorCaliper":
                    GetType = ROIType.SectorCaliper;
                    break;
                case "MatrixCircle":
                    GetType = ROIType.MatrixCircle;
                    break;

            }
            return GetType;
        }

        /// <summary>
        /// Writes a fixed two-byte buffer through SetParamUnit, bypassing PreValue. On a 0 result
        /// it reads the value back, and that read rebuilds the ROI list through
        /// OnGetValueCompleted.
        /// </summary>
        protected void SetDefault()
        {
            byte[] value = new byte[] { 0xFF, 0 };
            CurValueA = value;
        
            int nRet = SetParamUnit();
            if (nRet == 0)
            {
                GetParamUnit();
            }
            
        }

        /// <summary>
        /// Rebuilds the displayed state from CurValueA. It clears the list and tool flags, decodes
        /// the normalized ROIs, selects the last one (which deselects every other selecter), and
        /// sets the icon from that last ROI.
        /// </summary>
        public void NormalizeParseParamVal()
        {
            NormalizeROIList.Clear();
            SelectNone();
            NormalizeParseRoiProtocol();
            SelectROI(NormalizeROIList.LastOrDefault() as IROISelectable);
            NormalizeSelectRoiIcon();
        }

        /// <summary>
        /// Runs after every read, successful or not, so the drawn ROIs always reflect CurValueA
        /// afterwards.
        /// </summary>
        protected override void OnGetValueCompleted(bool success)
        {
            base.OnGetValueCompleted(success);
            NormalizeParseParamVal();
        }

        protected override void OnSetValueCompleted(bool success)
        {
            base.OnSetValueCompleted(success);
        }
        /// <summary>
        /// Leaves drawing mode when the view finishes showing, so no tool stays active from an
        /// earlier session.
        /// </summary>
        public override void OnShownFinish()
        {
            base.OnShownFinish();
            StopDrawROI();
        }

        /// <summary>
        /// Clears the tool flags and leaves draw mode. The IsStateForDrawROI setter also releases
        /// root.SelectedROI if this selecter holds it.
        /// </summary>
        private void StopDrawROI()
        {
            SelectNone();
            IsStateForDrawROI = false;
        }


        /// <summary>
        /// Created lazily. It writes without refreshing icons, for edits to existing ROIs rather
        /// than additions.
        /// </summary>
        public System.Windows.Input.ICommand ROIValueChangedCommand
        {
            get
            {
                if (this._ROIValueChangedCommand == null)
                    _ROIValueChangedCommand = new DelegateCommand(ROIValueChangedCmdExecute);
                return this._ROIValueChangedCommand;
            }
        }
        protected virtual void ROIValueChangedCmdExecute()
        {
            SetValue(false);
        }

        #region RoiLabel

        /// <summary>
        /// Name of the string parameter that stores the labels. Names starting with "%" use
        /// StayName when it is set. Otherwise ComName "Roi1" gives "Roi1Seq".
        /// </summary>
        public string ComNameSeq
        {
            get
            {
                if (Name != null && Name.StartsWith("%") && !string.IsNullOrEmpty(StayName))//只有复合ROI类参数用到
                {
                    return StayName + "Seq";
                }
                return ComName + "Seq";
            }
        }

        /// <summary>
        /// Read once on first access and cached. Later SetRoiSeq writes in this class do not
        /// refresh the cached array.
        /// </summary>
        private string[] _RoiSeq = null;
        public string[] RoiSeq
        {
            get
            {
                if (_RoiSeq == null)
                {
                    _RoiSeq = GetRoiSeq();
                }
                return _RoiSeq;
            }
        }

        /// <summary>
        /// Splits the stored label string on single spaces, so "1 3 2" gives ["1","3","2"]. Errors
        /// are logged, and when labels are off or the string is empty, an empty array is returned.
        /// </summary>
        private string[] GetRoiSeq()
        {
            if (IsDisplaySeq)
            {
                try
                {
                    var strVal = InnerGetStringParamValue(ComNameSeq);
                    LogHelper.objLog?.Info(strVal);
                    if (!string.IsNullOrEmpty(strVal))
                    {
                        return strVal.Split(' ');
                    }
                }
                catch (Exception e)
                {
                    LogHelper.objLog?.Error(e.Message);
                }
            }
            return new string[0];
        }

        /// <summary>
        /// Joins the labels of IROILabel entries in list order, separated by single spaces. For
        /// example, labels 1, 2 and 3 give "1 2 3".
        /// </summary>
        string GetRoiSeqStr(IList<IROI> roiInputs = null)
        {
            StringBuilder buf = new StringBuilder("");
            int count = 0;
            foreach (IROILabel roi in roiInputs.OfType<IROILabel>())
            {
                count++;
                buf.Append(roi.Label);
                if (count < roiInputs.Count)
                {
                    buf.Append(" ");
                }
            }
            return buf.ToString();
        }

        private void InnerSetRoiSeq(string value)
        {
            InnerSetStringParamValue(ComNameSeq, value);
        }

        /// <summary>
        /// Does nothing unless IsDisplaySeq is set. It defaults to ROIList, and errors are logged
        /// rather than thrown.
        /// </summary>
        private void SetRoiSeq(IList<IROI> roiInputs = null)
        {
            if (IsDisplaySeq)
            {
                try
                {
                    if (roiInputs == null)
                    {
                        roiInputs = this.ROIList;
                    }
                    string strVal = GetRoiSeqStr(roiInputs);
                    LogHelper.objLog?.Info(strVal);

                    InnerSetRoiSeq(strVal);
                }
                catch (Exception e)
                {
                    LogHelper.objLog?.Error(e.Message);
                }
            }
        }
        /// <summary>
        /// Gives the ROI the smallest label from 1 to RoiMaxNum that no ROI in ROIList already uses
        /// as a number. Non-numeric labels are ignored. If the new ROI is already in ROIList, its
        /// label from InitRoi counts as taken. For example, labels "1", "2" and "4" lead to "3".
        /// When every number up to RoiMaxNum is taken, the label is left unchanged.
        /// </summary>
        private void AddLabel(IROILabel roi)
        {
            if (IsDisplaySeq)
            {
                HashSet<int> uniqueRow = new HashSet<int>();
                var items = ROIList.OfType<IROILabel>().ToList();
                int val;
                foreach (var item in items)
                {
                    if (int.TryParse(item.Label, out val))
                    {
                        uniqueRow.Add(val);
                    }
                }
                for (var count = 1; count <= RoiMaxNum; count++)
                {
                    if (!uniqueRow.Contains(count))
                    {
                        roi.Label = count.ToString();
                        break;
                    }
                }
            }
        }

        #endregion RoiLabel

        #region ImageSize

        /// <summary>
        /// A zero width or height makes both values fall back to the current image size properties.
        /// Errors are logged and not thrown.
        /// </summary>
        private void SetImageSize(int imageWidth = 0, int imageHeight = 0)
        {
            try
            {
                if (imageWidth == 0 || imageHeight == 0)
                {
                    imageWidth = CurImageWidth;
                    imageHeight = CurImageHeight;
                }
                InnerSetImageSize(imageWidth, imageHeight);
            }
            catch (Exception e)
            {
                LogHelper.objLog?.Error(e.Message);
            }
        }

        /// <summary>
        /// Stored as "width,height" under DrawImageSize, for example "1920,1080".
        /// </summary>
        private void InnerSetImageSize(int imageWidth, int imageHeight)
        {
            InnerSetStringParamValue(ImageSize, string.Format("{0},{1}", imageWidth, imageHeight));
        }
        /// <summary>
        /// Parses the stored "width,height" string. A part that is not a number gives 0 through
        /// TryParse, and a missing string or a wrong number of parts gives 0 for both values.
        /// </summary>
        private void InnerGetImageSize(out int imageWidth, out int imageHeight)
        {
            var str = InnerGetStringParamValue(ImageSize);
            if (str != null)
            {
                var datas = str.Split(',');
                if (datas.Length == 2)
                {
                    int.TryParse(datas[0], out imageWidth);
                    int.TryParse(datas[1], out imageHeight);
                    return;
                }
            }
            imageWidth = 0;
            imageHeight = 0;
        }

        private const string ImageSize = "DrawImageSize";

        private int curImageWidth;

        /// <summary>
        /// Also raises IsHaveData, although that property does not read the image size.
        /// </summary>
        public int CurImageWidth
        {
            get
            {
                return curImageWidth;
            }
            set
            {
                if (curImageWidth != value)
                {
                    curImageWidth = value;
                    OnPropertyChanged("CurImageWidth");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        private int curImageHeight;

        public int CurImageHeight
        {
            get
            {
                return curImageHeight;
            }
            set
            {
                if (curImageHeight != value)
                {
                    curImageHeight = value;
                    OnPropertyChanged("CurImageHeight");
                    OnPropertyChanged("IsHaveData");
                }
            }
        }

        #endregion ImageSize

        #region IGroupRunParam

        /// <summary>
        /// Group runs show this parameter in a configuration dialog and provide no decorated data.
        /// </summary>
        string IGroupRunParam.DisplayForGroupType => "ConfigDialog";

        IDecorate IGroupRunParam.SupportDisplayForGroupData() => null;

        #endregion IGroupRunParam

        #region 解析Byte

        /// <summary>
        /// Reads exactly Marshal.SizeOf(T) bytes and marshals them into T. If fewer bytes remain,
        /// ReadBytes returns a shorter array, which is passed on as is.
        /// </summary>
        private T GetStruct<T>(BinaryReader binaryReader) where T : struct
        {
            int roiSize = Marshal.SizeOf(typeof(T));
            byte[] roiBytes = binaryReader.ReadBytes(roiSize);
            return ExternalCallHelper.BytesToStruct<T>(roiBytes, 0, roiBytes.Length);
        }

        /// <summary>
        /// Decodes a buffer, defaulting to CurValueA, into normalized ROIs that need no image size,
        /// adding them straight to NormalizeROIList. Each struct builds its model through
        /// GetNormalizeIROI with this selecter, the record index and the sequence flag. Decoding
        /// stops at the first no-shape record.
        /// </summary>
        private void NormalizeParseRoiProtocol(byte[] roiBuffer = null)
        {
            if (roiBuffer == null)
            {
                roiBuffer = CurValueA;
            }
            if (roiBuffer != null)
            {
                bool isSeq = true;
                // Same 22-byte rule as ParseRoiProtocol, passed to every struct as the sequence
                // flag.
                if (roiBuffer.Length > 22)
                {
                    isSeq = false;
                }
                using (MemoryStream stream = new MemoryStream(roiBuffer))
                {
                    BinaryReader binaryReader = new BinaryReader(stream);
                    while (stream.Position < roiBuffer.Length - 1)
                    {
                        //1个字节类型 + 1个字节索引 + 自身长度字节
                        byte roiType = binaryReader.ReadByte();
                        byte roiIndex = binaryReader.ReadByte();
                        IROI outputIroi = null;
                        ROIStructInterface roiStruct = null;
                        switch ((ROIType)roiType)
                        {
                            case ROIType.Avoid:
                            case ROIType.FullScreen: //全图可见不处理
                                return;

                            case ROIType.Box: //矩形
                                roiStruct = GetStruct<ROIBox>(binaryReader);
                                break;

                            case ROIType.SectorRing: //圆环
                                roiStruct = GetStruct<ROISectorRing>(binaryReader);
                                break;

                            case ROIType.Polygon: //多边形
                                long pos = stream.Position;
                                uint pointNum = binaryReader.ReadUInt32();
                                stream.Position = pos;
                                //计算剩余长度
                                byte[] polygonBytes = binaryReader.ReadBytes((int)pointNum * 8 + 4);
                                roiStruct = GetPolygonStruct(polygonBytes);
                                break;

                            case ROIType.LineCaliper: //线卡尺
                                roiStruct = GetStruct<ROILineCaliper>(binaryReader);
                                break;

                            case ROIType.CircleCaliper: //圆卡尺
                                roiStruct = GetStruct<ROICircleCaliper>(binaryReader);
                                break;

                            case ROIType.SectorCaliper: //扇形卡尺
                                roiStruct = GetStruct<ROISectorCaliper>(binaryReader);
                                break;

                            case ROIType.Point: //点
                                roiStruct = GetStruct<ROIPoint>(binaryReader);
                                break;

                            case ROIType.Line: //线
                                roiStruct = GetStruct<ROILine>(binaryReader);
                                break;

                            case ROIType.CircleMes: //圆测量
                                roiStruct = GetStruct<ROICicleMes>(binaryReader);
                                break;

                            case ROIType.MatrixCircle: //环形
                                roiStruct = GetStruct<ROIMatrixCircle>(binaryReader);
                                break;

                        }
                        // A type byte with no case here leaves roiStruct null, so parsing stops
                        // and any later records are not added.
                        if (roiStruct == null) return;
                        outputIroi = roiStruct.GetNormalizeIROI(this, roiIndex, isSeq);
                        // InitRoi runs before Add, so the label taken from RoiSeq lines up with
                        // this ROI's position in the buffer.
                        InitRoi(outputIroi);
                        NormalizeROIList.Add(outputIroi);
                    }
                }
            }
        }

        #endregion 解析Byte

        private void NormalizeRemoveROI(IROI roi)
        {
            NormalizeROIList.Remove(roi);
        }


        /// <summary>
        /// 结束编辑, 当削除＼出错等过程使编辑无法进行时
        /// </summary>
        private void NormalizeEndDrawRoi()
        {
            StopDrawROI();
        }


        /// <summary>
        /// When labels are shown, the ROI takes the stored label at its position, or else its
        /// position plus one. For example, with RoiSeq ["5","2"] and two ROIs already present, it
        /// gets "3". The change command is attached only for writable selecters, so edits in
        /// read-only ones never reach SetValue.
        /// </summary>
        protected virtual void InitRoi(IROI roiParameter)
        {
            if (IsDisplaySeq)
            {
                if(roiParameter is IROILabel roiLabel)
                {
                    if (ROIList.Count < RoiSeq.Length)
                    {
                        roiLabel.Label = RoiSeq[ROIList.Count];
                    }
                    else
                    {
                        roiLabel.Label = (ROIList.Count + 1).ToString();
                    }

                }
            }
            if (string.IsNullOrEmpty(AccessMode) || !AccessMode.ToLower().Contains("w"))
            {
                return;
            }
            roiParameter.DataChangedCommand = new DelegateCommand<IROI>(RoiParamChange);
        }

        /// <summary>
        /// Processes a ROI the view has just drawn or pasted. If the list already holds more than
        /// RoiMaxNum entries, the ROI is removed, drawing ends and a warning is shown. Otherwise it
        /// is initialised, older ROIs are replaced, a free label is assigned, the list is encoded
        /// and written, and drawing ends. Exceptions are logged.
        /// </summary>
        private void NormalizeRoiAdd(IROI roi)
        {
            try
            {
                if (NormalizeROIList.Count > RoiMaxNum)
                {
                    NormalizeRemoveROI(roi);
                    NormalizeEndDrawRoi();
                    VM.Controls.DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_ParamSet"), AppLocalizationService.GetLang("Lang_RoiMaxNumLimit"), MessageIcons.Warning,false);
                    return;
                }

                InitRoi(roi);
                ClearOldROI(roi);
                AddLabel(roi as IROILabel);
                SetValue(true);
                NormalizeEndDrawRoi();
            }
            catch (Exception ex)
            {
                LogHelper.Error("Message:" + ex.Message + "StackTrace:" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unless SelectType is ONLY_AVOID, removes every entry before the new ROI, so [A, B, new]
        /// becomes [new]. The last earlier ROI of the same concrete type is found before removal,
        /// and when both are calipers, its CaliperNum is copied to the new one.
        /// </summary>
        protected virtual void ClearOldROI(IROI newROI)
        {
            if (SelectType != ROIUseType.ONLY_AVOID)
            {
                var lastRoi = NormalizeROIList.LastOrDefault(p => p != newROI && p.GetType() == newROI.GetType());
                NormalizeROIList.RemoveRange(0, NormalizeROIList.IndexOf(newROI));
                if (newROI is ICaliper newCaliper && lastRoi is ICaliper oldCaliper)
                {
                    newCaliper.CaliperNum = oldCaliper.CaliperNum;
                }
            }
        }

        /// <summary>
        /// Leaves draw mode and resolves the OldROI marker. A real ROI deselects every other
        /// selecter and becomes CurROIData, and its icon is shown. A null ROI on an empty list
        /// lights the full-image icon only when FullScreenEnable is set.
        /// </summary>
        void IROISelecter.DoRoiSelect(IROI roi)
        {
            StopDrawROI();
            // OldROI acts as a marker meaning "use the selected ROI". When more than one ROI is
            // selected, the last selected one is used.
            if (roi == OldROI)
            {
                roi = NormalizeROIList.LastOrDefault(p => p is IROISelectable a && a.IsSelected);
            }
            if (roi != null)
            {
                ClearOtherROIGroup();
            }

            CurROIData = roi;

            ClearSelected();

            if (roi != null)
            {
                SelectRoiIcon(roi);
            }
            else
            {
                if (NormalizeROIList.Count < 1)
                {
                    if (FullScreenEnable)
                    {
                        FullScreen_ModuleEnableA = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears CurROIData if it was the deleted ROI, writes the reduced list and sets the icon
        /// from the new last ROI.
        /// </summary>
        void IROISelecter.DoRoiDeleted(IROI roi)
        {
            if (_CurROIData != null && _CurROIData == roi)
            {
                CurROIData = null;
            }
            SetValue(true);
            NormalizeSelectRoiIcon();
        }

        /// <summary>
        /// A pasted ROI follows the same path as a newly drawn one.
        /// </summary>
        void IROISelecter.DoRoiPaste(IROI roi)
        {
            AddROICommandExecute(roi);
        }
        /// <summary>
        /// False while a drag is in progress, which makes IROISelecter.UpdateROI return without
        /// changes.
        /// </summary>
        protected bool _CanUpdateROI = true;
        bool IROISelecter.CanUpdateROI { get => _CanUpdateROI; set { if (_CanUpdateROI != value) { _CanUpdateROI = value; OnPropertyChanged("CanUpdateROI"); } } }

        /// <summary>
        /// Refreshes existing ROI objects in place from the stored buffer instead of rebuilding the
        /// list. It is skipped while the selecter is hidden or a drag is in progress. Each ROI
        /// takes the first unused record of its mapped type, and that record is removed so the next
        /// ROI of the same type takes the following one. For example, two boxes receive the first
        /// and second box records in buffer order. The record index byte plays no part in this
        /// matching.
        /// </summary>
        void IROISelecter.UpdateROI()
        {
            if (!CustomVisible || !_CanUpdateROI) return;
            GetStructBytes();
            foreach (RoiBaseParameter roi in this.ROIList)
            {
                ROIType roiType = GetRoiType(roi.RoiType);
                if (!RoiByteData.ContainsKey(roiType))
                {
                    continue;
                }
                List<byte[]> bList = RoiByteData[roiType];
                byte[] value = null;
                if (roi is IPolygonROI pRoi)
                {
                    // A polygon takes the first record whose length fits its current point count.
                    // For example, 4 points need a 4*8+4 = 36 byte record.
                    value = bList.FirstOrDefault(p => p.Length == pRoi.PolygonPoints.Count * 8 + 4);
                }
                else
                {
                    value = bList.FirstOrDefault();
                }
                if (value == null)
                {
                    continue;
                }
                bList.Remove(value);
                // Record types without a case here are consumed from RoiByteData but change no
                // ROI.
                switch (roiType)
                {
                    case ROIType.SectorRing:
                        {
                            var roiStruct = ExternalCallHelper.BytesToStruct<ROISectorRing>(value, 0, value.Length);
                            roiStruct.UpdateIROI(roi);
                        }
                        break;

                    case ROIType.Box:
                        {
                            var roiStruct = ExternalCallHelper.BytesToStruct<ROIBox>(value, 0, value.Length);
                            roiStruct.UpdateIROI(roi as IRectROI);
                        }
                        break;

                    case ROIType.Polygon:
                        {
                            var roiStruct = GetPolygonStruct(value);
                            roiStruct.UpdateIROI(roi as IPolygonROI);
                        }
                        break;

                    case ROIType.Point:
                        {
                            var roiStruct = ExternalCallHelper.BytesToStruct<ROIPoint>(value, 0, value.Length);
                            roiStruct.UpdateIROI(roi as IPointROI);
                        }
                        break;

                    case ROIType.Line:
                        {
                            var roiStruct = ExternalCallHelper.BytesToStruct<ROILine>(value, 0, value.Length);
                            roiStruct.UpdateIROI(roi as ILineROI);
                        }
                        break;

                    case ROIType.CircleMes:
                        {
                            var roiStruct = ExternalCallHelper.BytesToStruct<ROICicleMes>(value, 0, value.Length);
                            roiStruct.UpdateIROI(roi as ICircleMesROI);
                        }
                        break;

                    case ROIType.LineCaliper:
                        {
                            var roiStruct = ExternalCallHelper.BytesToStruct<ROILineCaliper>(value, 0, value.Length);
                            roiStruct.UpdateIROI(roi as ILineCaliperROI);
                        }
                        break;

                    case ROIType.CircleCaliper:
                        {
                            var roiStruct = ExternalCallHelper.BytesToStruct<ROICircleCaliper>(value, 0, value.Length);
                            roiStruct.UpdateIROI(roi as ICircleCaliperROI);
                        }
                        break;

                    case ROIType.SectorCaliper:
                        {
                            var roiStruct = ExternalCallHelper.BytesToStruct<ROISectorCaliper>(value, 0, value.Length);
                            roiStruct.UpdateIROI(roi as ISectorCaliperROI);
                        }
                        break;

                    case ROIType.MatrixCircle:
                        {
                            var roiStruct = ExternalCallHelper.BytesToStruct<ROIMatrixCircle>(value, 0, value.Length);
                            roiStruct.UpdateIROI(roi as IMatrixCircleROI);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Deleting is allowed when full-image mode is enabled or SelectType is not ONLY.
        /// </summary>
        bool IROISelecter.CanDeleted(IROI roi)
        {
            return FullScreenEnable || SelectType != ROIUseType.ONLY;
        }

        bool IROISelecter.CanCopy(IROI roi)
        {
            return CanCopy(roi);
        }
        /// <summary>
        /// Virtual, so derived selecters can relax or tighten copying. Here copying is blocked only
        /// for ONLY.
        /// </summary>
        protected virtual bool CanCopy(IROI roi)
        {
            return SelectType != ROIUseType.ONLY;
        }

        #region IGroupRunParamWithMultiParams
        /// <summary>
        /// Takes a snapshot for group runs. It holds the raw bytes read from ParamsSource (not
        /// CurValueA), the stored image size parsed into numbers, and, when labels are shown, the
        /// labels of the current ROIList.
        /// </summary>
        object IGroupRunParamWithMultiParams.GetAllData()
        {
            ROIDataStore result = new ROIDataStore();
            result.Data = ((IUserBytesData)this.ParamsSource)[ComName];
            this.InnerGetImageSize(out int imageWidth, out int imageHeight);
            result.ImageWidth = imageWidth;
            result.ImageHeight = imageHeight;
            if (IsDisplaySeq)
            {
                result.SeqStr = GetRoiSeqStr(ROIList);
            }
            return result;
        }

        /// <summary>
        /// Restores a snapshot silently. It writes the image size when needSetImageSize is set,
        /// then the bytes and labels, without callbacks, PreValue changes or a list rebuild.
        /// Arguments of any other type are ignored.
        /// </summary>
        void IGroupRunParamWithMultiParams.SetAllData(object data)
        {
            if (data is ROIDataStore result)
            {
                if (needSetImageSize)
                {
                    this.InnerSetImageSize(result.ImageWidth, result.ImageHeight);
                }
                this.InnerSetValue(result.Data);
                if (IsDisplaySeq)
                {
                    this.InnerSetRoiSeq(result.SeqStr);
                }
            }
        }

        /// <summary>
        /// Nothing is held between group runs, so there is nothing to clear.
        /// </summary>
        void IGroupRunParamWithMultiParams.Clear()
        {
        }
        #endregion
    }
}
