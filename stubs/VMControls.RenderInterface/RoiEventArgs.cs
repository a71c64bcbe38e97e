// Stand-in for the vision platform's VMControls.RenderInterface.RoiEventArgs: a ROI an image view reports.
using System;

namespace VMControls.RenderInterface
{
    public class RoiEventArgs : EventArgs
    {
        public IROI Roi { get; set; }
    }
}
