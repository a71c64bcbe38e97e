using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Input;
namespace LanvoTo.ImageView
{
    /// <summary>
    /// Service to handle the selecting/unselecting of items on the canvas.
    /// </summary>
    public class SelectionService
    {
        #region Private members

        private IRoiOwner owner;

        #endregion // Private members

        public delegate void RoiDeChanged(List<RoiParameter> roiList);

        public event RoiDeChanged RoiDeChangedEvent;
        #region Public methods

        /// <summary>
        /// Gets the selected items from the owner.
        /// </summary>
        public List<RoiParameter> CurrentSelection
        {
            // Computed again on every read, so callers get a fresh list, and changing it does not
            // change the selection.
            get
            {
                // A null RoiList gives an empty list rather than null. Entries that are not
                // RoiParameter are skipped.
                IEnumerable<RoiParameter> mulRList = owner.RoiList?.OfType<RoiParameter>();
                var resList = mulRList?.Where(p => p.IsSelected).ToList();
                if (resList == null)
                {
                    return new List<RoiParameter>();
                }
                return resList;
            }
        }

        // ROI后续增删改查的调用的接口
        /// <summary>
        /// Create a new SelectionService for the owner.
        /// </summary>
        /// <param name="canvas">The owner in which this Service handles selection.</param>
        public SelectionService(IRoiOwner canvas)
        {
            // Fails early so later reads of owner.RoiList and IsSelectMulRoiEnable never meet a
            // null owner.
            if (canvas == null)
            {
                throw new Exception("canvas is null");
            }

            this.owner = canvas;
        }

        /// <summary>
        /// 选择ROI
        /// </summary>
        /// <param name="item"></param>
        public void SelectItem(object item)
        {
            // Clearing first makes this a single selection. Non-RoiParameter items are ignored and
            // leave the current selection intact.
            if (item is RoiParameter roi)
            {
                ClearSelection();
                AddToSelection(roi);
            }

        }

        /// <summary>
        /// Add a UI element to the selection.
        /// </summary>
        /// <param name="item"></param>
        public void AddToSelection(object item)
        {
            if (item is RoiParameter roi)
            {
                roi.IsSelected = true;
                // Only a DorderixImageView owner is told about the new selected ROI; other
                // IRoiOwner implementations only see the flag change.
                if (this.owner is DorderixImageView dorderix)
                {
                    dorderix.ChangeSelectedBaseROI(roi);
                }
            }
        }

        /// <summary>
        /// Remove a UI element to the selection.
        /// </summary>
        /// <param name="item"></param>
        public void RemoveFromSelection(object item)
        {
            if (item is RoiParameter roi)
            {
                roi.IsSelected = false;
            }
        }
        /// <summary>
        /// Clear the selection.
        /// </summary>
        public void ClearSelection()
        {
            // Iterates a snapshot list, so setting IsSelected inside the loop cannot break the
            // enumeration.
            CurrentSelection.ForEach(item => item.IsSelected = false);
        }

        /// <summary>
        /// Select all elements in the owner.
        /// </summary>
        public void SelectAll()
        {
            // Unlike CurrentSelection this does not guard against a null RoiList, and it does not
            // call ChangeSelectedBaseROI.
            foreach (var roi in owner.RoiList)
            {
                var item = roi as RoiParameter;
                if (item != null)
                {
                    item.IsSelected = true;
                }
            }
        }


        public void DeleteItem(RoiParameter roi)
        {
            if (roi == null)
            {
                return;
            }
            // The ROI is removed before its IsSelected check, so it is no longer in RoiList when
            // CurrentSelection is read below and is not added to removeList twice.
            owner.RoiList.Remove(roi);
            List<RoiParameter> removeList = new List<RoiParameter>();
            removeList.Add(roi);
            if (roi.IsSelected)
            {
                if (owner as DorderixImageView != null)
                {
                   var dorderix = owner as DorderixImageView;
                    dorderix.ChangeSelectedBaseROI(null);
                }
                // With multi-select on, deleting one selected ROI deletes every selected ROI. Each
                // is removed from RoiList while iterating a snapshot copy, which is safe.
                if (owner.IsSelectMulRoiEnable)
                {
                    foreach (var bRoi in CurrentSelection)
                    {
                        removeList.Add(bRoi);
                        owner.RoiList.Remove(bRoi);
                    }
                }
            }
            
            // Subscribers get every removed ROI, always including the one passed in.
            if (RoiDeChangedEvent != null)
            {
                RoiDeChangedEvent(removeList);
            }
        }


        /// <summary>
        /// ROI框选
        /// </summary>
        /// <param name="item"></param>
        public void RoiSelected(object item)
        {
            if (item is RoiParameter roi)
            {
                // Ctrl or Shift toggles the clicked ROI only when the owner allows multi-select;
                // otherwise the click falls through to a single selection.
                if ((((int)Keyboard.Modifiers) & (int)(ModifierKeys.Control | ModifierKeys.Shift)) != 0 && owner.IsSelectMulRoiEnable)
                {
                    if (roi.IsSelected)
                    {
                        RemoveFromSelection(roi);
                    }
                    else
                    {
                        AddToSelection(roi);

                    }
                }
                else if (!roi.IsSelected)
                {
                    SelectItem(roi);
                }
            }
        }

        /// <summary>
        /// 覆盖ROI中心旋转相关角度
        /// </summary>
        /// <param name="offset">旋转角度</param>
        /// <param name="roi">触发旋转的roi</param>
        public void ChangeSelectedCoverRoiAngle(double offset, object roi)
        {
            // The ROI that started the rotation is skipped because it has already been rotated;
            // only the other selected cover ROIs receive the same offset.
            foreach (var item in CurrentSelection)
            {
                if ((object)item == roi)
                {
                    continue;
                }
                var coverRoi = item as DorderixCoverRoiParameter;
                if (coverRoi != null)
                {
                    coverRoi.Angle += offset;
                }
            }
        }

        /// <summary>
        /// 覆盖ROI中改变相关ROI中心点位置
        /// </summary>
        /// <param name="xOffset">x方向偏移量</param>
        /// <param name="yOffset">y方向偏移量</param>
        /// <param name="roi">触发移动操作的ROI</param>
        public void ChangeSelectedCoverRoiPosition(double xOffset, double yOffset, object roi)
        {
            // Applies the same delta to the other selected cover ROIs so the group moves rigidly;
            // the ROI that started the move is skipped because it moved itself.
            foreach (var item in CurrentSelection)
            {
                if ((object)item == roi)
                {
                    continue;
                }
                var coverRoi = item as DorderixCoverRoiParameter;
                if (coverRoi != null)
                {
                    coverRoi.OriginPoint = new Point(coverRoi.OriginPoint.X + xOffset, coverRoi.OriginPoint.Y + yOffset);
                }
            }
        }
        #endregion // Public methods
    }
}
