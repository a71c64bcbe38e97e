// Stand-in for the vision platform's VM.Controls.BaseWindow, which is not served. The project
// has its own window base in GateWay.Control (015); this one hands on to it.
namespace VM.Controls
{
    public partial class BaseWindow : VeldeDor.Controls.BaseWindow
    {
    }
}
