/*
 * Holds two shared time limits: 10000 for camera lists and 500 for camera parameters.
 */
using VM.Core;
using VM.PlatformSDKCS;

namespace Apps.XmlParser.ParamTab
{
    public class CameraParam
    {
        public const int CameraListTimeLimit = 10 * 1000;

        public const int CameraParamTimeLimit = 500;
    }
}
