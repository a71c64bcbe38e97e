// Plain stand-in for the camera SDK's managed wrapper (MvCamCtrl.NET), with only the members
// VeldedorMvsCameraAdapter calls. No camera device is reached from here: enumeration finds none,
// and every call that needs an opened device answers DeviceNotFound.
namespace MvCamCtrl.NET;

public static class CErrorDefine
{
    public const int MV_OK = 0;
}

public static class CSystem
{
    public const uint MV_GIGE_DEVICE = 0x00000001;
    public const uint MV_USB_DEVICE = 0x00000004;

    /// <summary>Lists the devices of the given transport layers; the stand-in finds none.</summary>
    public static int EnumDevices(uint transportLayers, ref List<CCameraInfo> devices)
    {
        devices = [];
        return CErrorDefine.MV_OK;
    }
}

public class CCameraInfo
{
    public uint nTLayerType { get; set; }
}

public sealed class CGigECameraInfo : CCameraInfo
{
    public string chSerialNumber { get; set; } = string.Empty;
    public string chModelName { get; set; } = string.Empty;
    public string UserDefinedName { get; set; } = string.Empty;
    public uint nCurrentIp { get; set; }
}

public sealed class CUSBCameraInfo : CCameraInfo
{
    public string chSerialNumber { get; set; } = string.Empty;
    public string chModelName { get; set; } = string.Empty;
    public string UserDefinedName { get; set; } = string.Empty;
    public string chDeviceGUID { get; set; } = string.Empty;
}

public enum MV_CAM_EXPOSURE_AUTO_MODE : uint { MV_EXPOSURE_AUTO_MODE_OFF = 0 }

public enum MV_CAM_GAIN_MODE : uint { MV_GAIN_MODE_OFF = 0 }

public enum MV_CAM_TRIGGER_MODE : uint { MV_TRIGGER_MODE_OFF = 0, MV_TRIGGER_MODE_ON = 1 }

public enum MV_CAM_TRIGGER_SOURCE : uint { MV_TRIGGER_SOURCE_SOFTWARE = 7 }

public enum CameraPixelType { Undefined = 0 }

public sealed class CImage
{
    public byte[]? ImageData { get; set; }
    public uint FrameLen { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public CameraPixelType PixelType { get; set; }
}

public sealed class CFrameSpec
{
    public uint FrameNum { get; set; }
    public float ExposureTime { get; set; }
    public float Gain { get; set; }
}

public sealed class CFrameout
{
    public CImage Image { get; set; } = new();
    public CFrameSpec FrameSpec { get; set; } = new();
}

/// <summary>One camera handle. With no device behind it, nothing opens and no frame arrives.</summary>
public sealed class CCamera
{
    /// <summary>The stand-in's own code for "no such device".</summary>
    public const int DeviceNotFound = unchecked((int)0x80000013);

    public bool IsDeviceConnected() => false;

    public int CreateHandle(ref CCameraInfo device) => DeviceNotFound;

    public int OpenDevice() => DeviceNotFound;

    public int GIGE_GetOptimalPacketSize() => DeviceNotFound;

    public int SetIntValue(string name, long value) => DeviceNotFound;

    public int SetEnumValue(string name, uint value) => DeviceNotFound;

    public int SetFloatValue(string name, float value) => DeviceNotFound;

    public int SetCommandValue(string name) => DeviceNotFound;

    public int StartGrabbing() => DeviceNotFound;

    public int StopGrabbing() => DeviceNotFound;

    public int GetImageBuffer(ref CFrameout frame, int timeoutMilliseconds) => DeviceNotFound;

    public int FreeImageBuffer(ref CFrameout frame) => DeviceNotFound;

    /// <summary>Nothing was opened, so closing and releasing always succeed.</summary>
    public int CloseDevice() => CErrorDefine.MV_OK;

    public int DestroyHandle() => CErrorDefine.MV_OK;
}
