/*
 * Lets the user list GigE and USB3 cameras through the MvCamCtrl.NET SDK, open one in free-running
 * continuous mode, and stream its frames into the control's image view. The find button fills
 * m_stDeviceList and the combo box, and the open button turns the selected entry into a device on
 * the shared m_MyCamera handle. The start button registers ImageCallBack and starts grabbing. Each
 * frame is copied or converted into a new ImageData, then posted to the UI thread to update
 * ImageSource and the counters. Buttons are expected in the order find, open, start, stop, close,
 * and Dispose stops, closes and destroys whatever is left.
 */
namespace FrontendUI.WPF.Controls
{
    using Apps.ErrorCode;
    using Apps.Log;
    using MvCamCtrl.NET;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for CameraPreviewControl.xaml
    /// </summary>
    public partial class CameraPreviewControl : BaseControl
    {
        public const string CValueType = "camera";

        /// <summary>
        /// Kept in a field so the delegate handed to native code stays referenced for as long as
        /// grabbing runs; a delegate held only by unmanaged code can be garbage-collected and the
        /// next callback would then call into freed memory.
        /// </summary>
        private MyCamera.cbOutputExdelegate m_cbImage = null;

        #region Camera Parameter
        /// <summary>
        /// One SDK handle shared by every handler; bnOpen recreates it only if it is null, so open,
        /// grab, stop and close all act on the same device.
        /// </summary>
        MyCamera m_MyCamera = new MyCamera();        
        /// <summary>
        /// Filled by DeviceListAcq; combo box items are added in enumeration order, so
        /// cmbDeviceList.SelectedIndex is used directly as the index into pDeviceInfo.
        /// </summary>
        MyCamera.MV_CC_DEVICE_INFO_LIST m_stDeviceList = new MyCamera.MV_CC_DEVICE_INFO_LIST();
        /// <summary>
        /// Applied to the frame's pixel type in ImageCallBack; the low 16 bits it keeps are
        /// compared against the ranges there.
        /// </summary>
        const UInt32 MV_GVSP_PIX_ID_MASK = 0x0000FFFF;         // 数据格式对应的id位
        const UInt32 MV_GVSP_PIX_COLOR_MASK = 0xFF000000;      // 数据格式类型值 0-彩色
        /// <summary>
        /// The value the top byte must equal, after masking with MV_GVSP_PIX_COLOR_MASK, for a
        /// frame to count as colour.
        /// </summary>
        const UInt32 MV_GVSP_PIX_COLOR = 0x02000000;

        /// <summary>
        /// Set on the UI thread from the frame number of the latest callback.
        /// </summary>
        public int _imageNum = 0;

        /// <summary>
        /// Raises a change notification only when the number differs, so repeated equal values
        /// cause no binding update.
        /// </summary>
        public int ImageNum
        {
            get { return _imageNum; }
            set
            {
                if (_imageNum != value)
                {
                    _imageNum = value;
                    OnPropertyChanged("ImageNum");
                }
            }
        }

        private int _LostPackgeNum = 0;

        /// <summary>
        /// Lost-packet count reported for the most recent frame, updated together with ImageNum on
        /// the UI thread.
        /// </summary>
        public int LostPackgeNum
        {
            get { return _LostPackgeNum; }
            set
            {
                if (_LostPackgeNum != value)
                {
                    _LostPackgeNum = value;
                    OnPropertyChanged("LostPackgeNum");
                }
            }
        }
        #endregion Camera Parameter

        private Apps.Data.ImageData imageSource;

        /// <summary>
        /// Latest frame produced by ImageCallBack; each callback builds a fresh ImageData and
        /// assigns it here.
        /// </summary>
        public Apps.Data.ImageData ImageSource
        {
            get { return imageSource; }
            set
            {
                if (imageSource != value)
                {
                    imageSource = value;
                    OnPropertyChanged("ImageSource");
                }
            }
        }

        public CameraPreviewControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Calls the base setup first, then replaces the list of property names held in
        /// _propertyFilters.
        /// </summary>
        protected override void PreInit()
        {
            base.PreInit();

            //移除属性
            this._propertyFilters = new[] { "Margin", "Size", "Background", "BorderBrush", "FitSize" };
        }

        /// <summary>
        /// Runs the base disposal first, then stop, close and destroy in that order; return codes
        /// are not checked, so all three calls run even when no device was opened or grabbing never
        /// started.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (m_MyCamera != null)
            {
                m_MyCamera.MV_CC_StopGrabbing_NET();
                m_MyCamera.MV_CC_CloseDevice_NET();
                // ch:销毁设备 | en:Destroy Device
                m_MyCamera.MV_CC_DestroyDevice_NET();
            }
        }

        private void BtnToolZoomOut_Click(object sender, RoutedEventArgs e)
        {
            this.imageView.Enlarge();
        }

        private void BtnToolZoomIn_Click(object sender, RoutedEventArgs e)
        {
            this.imageView.Shrink();
        }

        /// <summary>
        /// Resets the image view by calling its Init.
        /// </summary>
        private void BtnToolRegionScale_Click(object sender, RoutedEventArgs e)
        {
            this.imageView.Init();
        }

        /// <summary>
        /// Moves the image view into a modal full-screen window and back. A WPF element can have
        /// only one parent, so it is removed from the viewbox before SetChild and detached with
        /// RemoveChild before being re-added; ShowDialog blocks until the window closes.
        /// </summary>
        private void m_btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            LanvoTo.Controls.FullScreen fullScreen = new LanvoTo.Controls.FullScreen();
            fullScreen.DataContext = this.viewbox.DataContext;

            this.viewbox.Children.Remove(imageView);
            fullScreen.SetChild(this.imageView);
            fullScreen.ShowDialog();
            fullScreen.RemoveChild();

            this.viewbox.Children.Add(imageView);
        }

        /// <summary>
        /// Needs DeviceListAcq to have run and an item to be selected; otherwise it returns without
        /// doing anything.
        /// </summary>
        private void bnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (m_stDeviceList.nDeviceNum == 0 || cmbDeviceList.SelectedIndex == -1)
            {
                return;
            }
            MyCamera.MV_CC_DEVICE_INFO device =
            (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure
            (m_stDeviceList.pDeviceInfo[cmbDeviceList.SelectedIndex], typeof(MyCamera.MV_CC_DEVICE_INFO));

            if (null == m_MyCamera)
            {
                m_MyCamera = new MyCamera();
                if (null == m_MyCamera)
                {
                    return;
                }
            }

            // Binds the handle to the selected device; every later SDK call on m_MyCamera acts on
            // this device.
            int nRet = m_MyCamera.MV_CC_CreateDevice_NET(ref device);
            if (MyCamera.MV_OK != nRet)
            {
                VM.Controls.DorderixMessageBox.Show($"{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                LogHelper.frontedLog.Error($"Device create fail:{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                return;
            }

            // ch:打开设备 | en:Open device
            nRet = m_MyCamera.MV_CC_OpenDevice_NET();
            // On an open failure the handle is destroyed, so a later open starts again from
            // CreateDevice.
            if (MyCamera.MV_OK != nRet)
            {
                m_MyCamera.MV_CC_DestroyDevice_NET();
                VM.Controls.DorderixMessageBox.Show($"{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                LogHelper.frontedLog.Error($"Device open fail:{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                return;
            }

            // ch:探测网络最佳包大小(只对GigE相机有效) | en:Detection network optimal package size(It only works for the GigE camera)
            if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
            {
                int nPacketSize = m_MyCamera.MV_CC_GetOptimalPacketSize_NET();
                if (nPacketSize > 0)
                {
                    nRet = m_MyCamera.MV_CC_SetIntValue_NET("GevSCPSPacketSize", (uint)nPacketSize);
                    if (nRet != MyCamera.MV_OK)
                    {
                        VM.Controls.DorderixMessageBox.Show($"{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                        LogHelper.frontedLog.Error($"Set Packet Size failed:{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                    }
                }
                else
                {
                    VM.Controls.DorderixMessageBox.Show($"{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                    LogHelper.frontedLog.Error($"Get Packet Size failed:{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                }
            }

            // ch:设置采集模式为连续模式 | en:Set Continues Aquisition Mode
            nRet = m_MyCamera.MV_CC_SetEnumValue_NET("AcquisitionMode", (uint)MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_CONTINUOUS);
            // Continuous acquisition with the trigger off makes the camera deliver frames without
            // an external trigger once grabbing starts; if either setting fails the method returns
            // and the device stays open.
            if (MyCamera.MV_OK != nRet)
            {
                VM.Controls.DorderixMessageBox.Show($"{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                LogHelper.frontedLog.Error($"Set Continues Aquisition Mode fail:{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                return;
            }

            // ch:设置触发模式为off | en:Set Trigger Mode as off
            nRet = m_MyCamera.MV_CC_SetEnumValue_NET("TriggerMode", (uint)MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF);
            if (MyCamera.MV_OK != nRet)
            {
                VM.Controls.DorderixMessageBox.Show($"{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                LogHelper.frontedLog.Error($"Set Trigger Mode fail:{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                return;
            }
        }

        /// <summary>
        /// Closes and then destroys the device; if closing fails it returns before the destroy,
        /// leaving the handle's device in place.
        /// </summary>
        private void bnClose_Click(object sender, RoutedEventArgs e)
        {
            int nRet;
            // ch:关闭设备 | en:Close device
            nRet = m_MyCamera.MV_CC_CloseDevice_NET();
            if (MyCamera.MV_OK != nRet)
            {
                VM.Controls.DorderixMessageBox.Show($"{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                LogHelper.frontedLog.Error($"Close device Fail:{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                return;
            }

            // ch:销毁设备 | en:Destroy device
            nRet = m_MyCamera.MV_CC_DestroyDevice_NET();
            if (MyCamera.MV_OK != nRet)
            {
                VM.Controls.DorderixMessageBox.Show($"{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                LogHelper.frontedLog.Error($"Destroy device Fail:{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                return;
            }
        }

        /// <summary>
        /// Expects the device to have been opened by bnOpen; with no selection it returns early.
        /// Exceptions are only logged.
        /// </summary>
        private void bnStartGrab_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int top_index = cmbDeviceList.SelectedIndex;
                if (top_index < 0)
                {
                    return;
                }

                MyCamera.MV_CC_DEVICE_INFO device =
                (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure
                (m_stDeviceList.pDeviceInfo[top_index], typeof(MyCamera.MV_CC_DEVICE_INFO));

                int nRet = 0;
                // MV_CC_RegisterImageCallBackEx 设置图像数据回调
                m_cbImage = new MyCamera.cbOutputExdelegate(ImageCallBack);
                nRet = m_MyCamera.MV_CC_RegisterImageCallBackEx_NET(m_cbImage, IntPtr.Zero);
                if (MyCamera.MV_OK != nRet)
                {
                    VM.Controls.DorderixMessageBox.Show($"{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                    LogHelper.frontedLog.Error($"MV_CC_RegisterImageCallBackEx_NET:{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                    return;
                }

                // ch:开始取流 | en:Start Grabbing
                nRet = m_MyCamera.MV_CC_StartGrabbing_NET();
                if (MyCamera.MV_OK != nRet)
                {
                    VM.Controls.DorderixMessageBox.Show($"{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                    LogHelper.frontedLog.Error($"MV_CC_StartGrabbing_NET:{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                    return;
                }
            }
            catch (Exception exc)
            {
                LogHelper.frontedLog.Error(exc);
            }
        }

        /// <summary>
        /// Stops frame delivery without closing, so grabbing can be started again on the same open
        /// device.
        /// </summary>
        private void bnStopGrab_Click(object sender, RoutedEventArgs e)
        {
            // ch:停止取流 | en:Stop Grabbing
            int nRet = m_MyCamera.MV_CC_StopGrabbing_NET();
            if (nRet != MyCamera.MV_OK)
            {
                VM.Controls.DorderixMessageBox.Show($"{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                LogHelper.frontedLog.Error($"MV_CC_StopGrabbing_NET:{ErrorCodeInfo.GetErrorInfo(nRet)}({nRet:x8})");
                return;
            }
        }

        private void find_Click(object sender, RoutedEventArgs e)
        {
            // ch:创建设备列表 | en:Create Device List
            DeviceListAcq();
        }

        /// <summary>
        /// Resets the combo box and device count before enumerating, so if enumeration fails the
        /// list stays empty and bnOpen's guard returns early.
        /// </summary>
        private void DeviceListAcq()
        {
            System.GC.Collect();
            cmbDeviceList.Items.Clear();
            m_stDeviceList.nDeviceNum = 0;
            int nRet = MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE,
                                                      ref m_stDeviceList);
            if (0 != nRet)
            {
                return;
            }

            // ch:在窗体列表中显示设备名 | en:Display device name in the form list
            for (int i = 0; i < m_stDeviceList.nDeviceNum; i++)
            {
                MyCamera.MV_CC_DEVICE_INFO device =
                    (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_stDeviceList.pDeviceInfo[i],
                                                                                typeof(MyCamera.MV_CC_DEVICE_INFO));
                // Display text is the user-defined name when it is non-empty, otherwise
                // manufacturer and model, with the serial number in parentheses, prefixed by GEV:
                // for GigE or U3V: for USB3.
                if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                {
                    MyCamera.MV_GIGE_DEVICE_INFO gigeInfo =
                        (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo,
                                                                                     typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                    if (gigeInfo.chUserDefinedName != "")
                    {
                        cmbDeviceList.Items.Add("GEV: " + gigeInfo.chUserDefinedName + " (" + gigeInfo.chSerialNumber + ")");
                    }
                    else
                    {
                        cmbDeviceList.Items.Add("GEV: " + gigeInfo.chManufacturerName + " " + gigeInfo.chModelName + " (" + gigeInfo.chSerialNumber + ")");
                    }
                }
                else if (device.nTLayerType == MyCamera.MV_USB_DEVICE)
                {
                    MyCamera.MV_USB3_DEVICE_INFO usbInfo =
                        (MyCamera.MV_USB3_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stUsb3VInfo,
                                                                                     typeof(MyCamera.MV_USB3_DEVICE_INFO));
                    if (usbInfo.chUserDefinedName != "")
                    {
                        cmbDeviceList.Items.Add("U3V: " + usbInfo.chUserDefinedName + " (" + usbInfo.chSerialNumber + ")");
                    }
                    else
                    {
                        cmbDeviceList.Items.Add("U3V: " + usbInfo.chManufacturerName + " " + usbInfo.chModelName + " (" + usbInfo.chSerialNumber + ")");
                    }
                }
            }

            // ch:选择第一项 | en:Select the first item
            if (m_stDeviceList.nDeviceNum != 0)
            {
                cmbDeviceList.SelectedIndex = 0;
            }
        }

        // detail image information
        private void ImageCallBack(IntPtr pData, ref MyCamera.MV_FRAME_OUT_INFO_EX pFrameInfo, IntPtr pUser)
        {
            try
            {
                Apps.Data.ImageData cbImage = new Apps.Data.ImageData();

                // 根据回调获取到的结构体，判读并转换摄像头当前的图像格式
                var bIsColor = (((UInt32)pFrameInfo.enPixelType & MV_GVSP_PIX_COLOR_MASK) == MV_GVSP_PIX_COLOR);
                uint tmp = (uint)(int)pFrameInfo.enPixelType & MV_GVSP_PIX_ID_MASK;
                // For example a low 16-bit id of 0x0009 falls in 0x0008–0x0013, so bIsBayer is
                // true and the frame becomes Rgb24 even though the colour-mask test may be false;
                // any id outside both ranges without the colour byte becomes Gray8.
                var bIsBayer = (tmp >= 0x0008 && tmp <= 0x0013) || (tmp >= 0x0026 && tmp <= 0x0031);

                bool isColorImage = bIsColor || bIsBayer;

                cbImage.PixelFormat = isColorImage ? PixelFormats.Rgb24 : PixelFormats.Gray8;

                cbImage.Width = pFrameInfo.nWidth;
                cbImage.Height = pFrameInfo.nHeight;
                // Holds bytes per pixel rather than a row stride: Rgb24 gives 24/8 = 3 and Gray8
                // gives 1; a 640×480 colour frame therefore needs 640×480×3 = 921600 bytes.
                int stride = cbImage.PixelFormat.BitsPerPixel / 8;
                int bufferSize = pFrameInfo.nWidth * pFrameInfo.nHeight * stride;

                // Allocates a buffer when none exists or the existing one is smaller than the
                // frame needs.
                if ((cbImage.ImageBuffer?.Length ?? 0) < bufferSize)
                {
                    cbImage.ImageBuffer = new Byte[bufferSize];
                }

                // When the camera's pixel type differs from the SDK code of the chosen WPF format,
                // the SDK converts into the buffer; when they match, the raw nFrameLen bytes are
                // copied as they are.
                if ((uint)(int)pFrameInfo.enPixelType != Apps.Data.ImageData.GetPixelFormatProtocolCode(cbImage.PixelFormat))
                {
                    ConvertPixelFormat(ref pFrameInfo, pData, ref cbImage);
                }
                else
                {
                    // 相机原始数据格式直接复制
                    Marshal.Copy(pData, cbImage.ImageBuffer, 0, (int)pFrameInfo.nFrameLen);
                }

                // Copied into locals because pFrameInfo is a ref parameter, and C# does not allow
                // a ref parameter to be captured by the lambda below.
                int tempLostPackgeNum = System.Convert.ToInt32(pFrameInfo.nLostPacket);
                int tempImageNum = System.Convert.ToInt32(pFrameInfo.nFrameNum);

                // BeginInvoke queues the update on the UI thread and returns immediately, so the
                // callback does not wait for the UI, and property change notifications are raised
                // on the UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ImageSource = cbImage;
                    LostPackgeNum = tempLostPackgeNum;
                    ImageNum = tempImageNum;
                }));
            }
            catch (Exception exc)
            {
                // Exceptions are logged here so they do not propagate back into the SDK's calling
                // thread.
                LogHelper.frontedLog.Error(exc.Message + exc.StackTrace);
            }
        }

        /// <summary>
        /// Fills the SDK conversion parameters from the frame info and writes the converted pixels
        /// straight into dstImage.ImageBuffer, whose length is passed as the destination capacity.
        /// </summary>
        private void ConvertPixelFormat(ref MyCamera.MV_FRAME_OUT_INFO_EX pFrameInfo, IntPtr pData, ref Apps.Data.ImageData dstImage)
        {
            MyCamera.MV_PIXEL_CONVERT_PARAM stPixelConvertParam = new MyCamera.MV_PIXEL_CONVERT_PARAM();

            // 参数赋值
            stPixelConvertParam.enDstPixelType = (MyCamera.MvGvspPixelType)(long)Apps.Data.ImageData.GetPixelFormatProtocolCode(dstImage.PixelFormat);
            stPixelConvertParam.enSrcPixelType = pFrameInfo.enPixelType;
            stPixelConvertParam.nHeight = pFrameInfo.nHeight;
            stPixelConvertParam.nWidth = pFrameInfo.nWidth;
            stPixelConvertParam.nSrcDataLen = pFrameInfo.nFrameLen;
            stPixelConvertParam.pSrcData = pData;
            stPixelConvertParam.nDstBufferSize = (uint)dstImage.ImageBuffer.Length;

            // Pinned so the garbage collector cannot move the array while native code writes into
            // it through dstPtr.
            GCHandle hDst = GCHandle.Alloc(dstImage.ImageBuffer, GCHandleType.Pinned);
            IntPtr dstPtr = hDst.AddrOfPinnedObject();

            stPixelConvertParam.pDstBuffer = dstPtr;

            // If m_MyCamera is null the result is null, which compares unequal to MV_OK, so that
            // case is logged as a failure too.
            int? nRet = m_MyCamera?.MV_CC_ConvertPixelType_NET(ref stPixelConvertParam);
            if (nRet != MyCamera.MV_OK)
            {
                LogHelper.frontedLog.Error("MV_CC_ConvertPixelType_NET:" + nRet);
            }

            // Releases the pin once conversion has returned; the buffer keeps whatever the SDK
            // wrote even when the call failed.
            if (hDst.IsAllocated)
            {
                hDst.Free();
            }
        }
    }
}
