// Stand-in for the vision platform's VM.Controls.BaseWindow, which is not served. The project
// has its own window base in GateWay.Control (015); this one hands on to it.
using System.Linq;
using System.Windows;

namespace VM.Controls
{
    public partial class BaseWindow : VeldeDor.Controls.BaseWindow
    {
        public BaseWindow()
        {
            if (Application.Current != null)
                LastWindow = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        }

        /// <summary>The window that was active when this one was made, which a closing window raises again.</summary>
        public Window LastWindow { get; }
    }
}
