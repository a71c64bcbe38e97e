/*
 * Holds the ROI shapes shown for a module result, the selected shape and visibility flags, raising
 * PropertyChanged when ROIItemsData, CurSelectedROIData or ROIVisible change. Entries of
 * ROIItemsData that are RoiParameter with a null Tag form the module's own ROIs; CurROIData and
 * GetROIItemByType search only those.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using LanvoTo.ImageView;

namespace VMControls.Data
{
    public class ModuleResultViewData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ObservableCollection<object> _ROIItemsData = new ObservableCollection<object>();
        public ObservableCollection<object> ROIItemsData
        {
            get
            {
                return _ROIItemsData;
            }
            set
            {
                // Replacing the collection notifies; adding or removing items inside it relies on
                // the collection's own change events.
                if (_ROIItemsData != value)
                {
                    _ROIItemsData = value;
                    this.NotifyPropertyChanged("ROIItemsData");
                }
            }
        }

        public RoiParameter CurROIData
        {
            get
            {
                // Returns the last untagged RoiParameter, for example the second of two untagged
                // ones, or null when there are none; this computed value raises no change
                // notification.
                if (_ROIItemsData.Count > 0)
                {
                    return
                     _ROIItemsData.OfType<RoiParameter>().LastOrDefault(p => p.Tag == null);
                }
                else return null;
            }
        }
        private object _CurSelectedROIData;
        public object CurSelectedROIData
        {
            get
            {
                return _CurSelectedROIData;
            }
            set
            {
                if (_CurSelectedROIData != value)
                {
                    _CurSelectedROIData = value;
                    this.NotifyPropertyChanged("CurSelectedROIData");
                }
            }
        }

        private bool _roiflag =false  ;
        public bool ROIFlag
        {
            get
            {
                return _roiflag;
            }
            set
            {
                // Unlike the other setters this stores the value without raising PropertyChanged.
                _roiflag = value;
            }
        }

        public bool _ROIVisible = false;

        public bool ROIVisible
        {
            get
            {
                return _ROIVisible;
            }
            set
            {
                if (_ROIVisible != value)
                {
                    _ROIVisible = value;
                    this.NotifyPropertyChanged("ROIVisible");
                }
            }
        }

        public void GetROIItemByType<T>(ref T Item)
        {
            // Takes the first untagged RoiParameter that is a T and writes it through the ref
            // parameter; if none matches, Item keeps the value the caller passed in.
            foreach (var roi in this.ROIItemsData.OfType<RoiParameter>().Where(p => p.Tag == null))
            {
                if (roi is T)
                {
                    // Casting through object lets the compiler accept a conversion to the
                    // unconstrained type parameter.
                    Item = (T)(object)roi;
                    break;
                }
            }
        }
    }
}
