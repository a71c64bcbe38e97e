// Stand-in for the vision platform's VMControls.RenderInterface.IGetROI: an object whose ROIs an image view reads and writes.
using System.Collections.Generic;

namespace VMControls.RenderInterface
{
    public interface IGetROI
    {
        void SetRoiList(int imageWidth, int imageHeight, List<IROI> roiInputs);

        void GetRoiList(int imageWidth, int imageHeight, List<IROI> roiResults);
    }
}
