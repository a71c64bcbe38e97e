// Plain stand-in for the older form of the camera SDK's managed wrapper (MvCamCtrl.NET.MyCamera),
// with only the members the designer's camera preview (016) calls. No camera device is reached
// from here: enumeration finds none, and every call on a device is refused.
using System.Runtime.InteropServices;

namespace MvCamCtrl.NET;

public class MyCamera
{
    public const int MV_OK = 0;
    /// <summary>The answer of every device call: no device is open.</summary>
    private const int MV_E_HANDLE = unchecked((int)0x80000000);
    public const uint MV_GIGE_DEVICE = 0x00000001;
    public const uint MV_USB_DEVICE = 0x00000004;

    public delegate void cbOutputExdelegate(IntPtr pData, ref MV_FRAME_OUT_INFO_EX pFrameInfo, IntPtr pUser);

    /// <summary>
    /// The SDK's enum names each pixel format; this one names none, so pixel types pass through
    /// only as numbers.
    /// </summary>
    public enum MvGvspPixelType : long { }

    public enum MV_CAM_ACQUISITION_MODE : uint { MV_ACQ_MODE_CONTINUOUS = 2 }

    public enum MV_CAM_TRIGGER_MODE : uint { MV_TRIGGER_MODE_OFF = 0 }

    public struct MV_CC_DEVICE_INFO_LIST
    {
        public uint nDeviceNum;
        public IntPtr[] pDeviceInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MV_CC_DEVICE_INFO
    {
        public uint nTLayerType;
        public SPECIAL_INFO SpecialInfo;

        [StructLayout(LayoutKind.Sequential)]
        public struct SPECIAL_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 540)]
            public byte[] stGigEInfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 540)]
            public byte[] stUsb3VInfo;
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MV_GIGE_DEVICE_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string chManufacturerName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string chModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string chSerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string chUserDefinedName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MV_USB3_DEVICE_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string chManufacturerName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string chModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string chSerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string chUserDefinedName;
    }

    public struct MV_FRAME_OUT_INFO_EX
    {
        public ushort nWidth;
        public ushort nHeight;
        public MvGvspPixelType enPixelType;
        public uint nFrameNum;
        public uint nFrameLen;
        public uint nLostPacket;
    }

    public struct MV_PIXEL_CONVERT_PARAM
    {
        public ushort nWidth;
        public ushort nHeight;
        public MvGvspPixelType enSrcPixelType;
        public IntPtr pSrcData;
        public uint nSrcDataLen;
        public MvGvspPixelType enDstPixelType;
        public IntPtr pDstBuffer;
        public uint nDstBufferSize;
    }

    /// <summary>Lists the devices of the given transport layers; the stand-in finds none.</summary>
    public static int MV_CC_EnumDevices_NET(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList)
    {
        stDevList.nDeviceNum = 0;
        stDevList.pDeviceInfo = [];
        return MV_OK;
    }

    /// <summary>Reads a structure from the bytes of a device's transport-layer information.</summary>
    public static object ByteToStruct(byte[] bytes, Type type)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(type));
        try
        {
            Marshal.Copy(bytes, 0, buffer, Math.Min(bytes.Length, Marshal.SizeOf(type)));
            return Marshal.PtrToStructure(buffer, type)!;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    public int MV_CC_CreateDevice_NET(ref MV_CC_DEVICE_INFO stDevInfo) => MV_E_HANDLE;
    public int MV_CC_OpenDevice_NET() => MV_E_HANDLE;
    /// <summary>The optimal GigE packet size; with no device, an error code (not a size).</summary>
    public int MV_CC_GetOptimalPacketSize_NET() => MV_E_HANDLE;
    public int MV_CC_SetIntValue_NET(string strKey, uint nValue) => MV_E_HANDLE;
    public int MV_CC_SetEnumValue_NET(string strKey, uint nValue) => MV_E_HANDLE;
    /// <summary>
    /// The callback is ignored and never stored or called, so no frame ever reaches it; the SDK
    /// instead calls it for each frame once grabbing starts.
    /// </summary>
    public int MV_CC_RegisterImageCallBackEx_NET(cbOutputExdelegate cbOutput, IntPtr pUser) => MV_E_HANDLE;
    public int MV_CC_StartGrabbing_NET() => MV_E_HANDLE;
    public int MV_CC_StopGrabbing_NET() => MV_E_HANDLE;
    public int MV_CC_CloseDevice_NET() => MV_E_HANDLE;
    public int MV_CC_DestroyDevice_NET() => MV_E_HANDLE;
    public int MV_CC_ConvertPixelType_NET(ref MV_PIXEL_CONVERT_PARAM stConvertParam) => MV_E_HANDLE;
}
