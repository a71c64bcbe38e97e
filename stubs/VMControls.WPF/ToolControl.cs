// Plain stand-in for the vision platform's VMControls.WPF.ToolControl, which opens the platform's
// global settings windows (cameras, communication, lights, global variables). Those windows are
// the platform's own, so each call says that they are not available.
namespace VMControls.WPF
{
    public static class ToolControl
    {
        public static void CameraSet()
        {
            Refuse();
        }

        public static void CommSetWithNoHide()
        {
            Refuse();
        }

        public static void LightSet()
        {
            Refuse();
        }

        public static void GlobalVariable()
        {
            Refuse();
        }

        private static void Refuse()
        {
            VM.Controls.DorderixMessageBox.Show("The vision platform's global settings are not available.", VM.Controls.MessageIcons.Warning);
        }
    }
}
