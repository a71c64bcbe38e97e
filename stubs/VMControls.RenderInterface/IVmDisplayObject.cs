// Stand-in for the vision platform's VMControls.RenderInterface.IVmDisplayObject: a module's display
// object (024's Apps.XmlParser.Object), whose ValueChanged hands its results to an image control.
using System;

namespace VMControls.RenderInterface
{
    public interface IVmDisplayObject
    {
        event EventHandler ValueChanged;
    }
}
