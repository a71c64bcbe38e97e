/*
 * Holds two view flags, CanOperate and IsRuning, which both start as true; each setter raises a
 * change notification only when the value actually changes.
 */
using GateWay.Data;

namespace GateWayFramework
{
    public class GwModule : NotifyPropertyChangedBaseNode
    {
        private bool canOperate = true;

        public bool CanOperate
        {
            get { return canOperate; }
            set
            {
                if (this.canOperate != value)
                {
                    this.canOperate = value;
                    this.OnPropertyChanged("CanOperate");
                }
            }
        }
        private bool isRuning = true;

        public bool IsRuning
        {
            get { return isRuning; }
            set
            {
                if (this.isRuning != value)
                {
                    this.isRuning = value;
                    this.OnPropertyChanged("IsRuning");
                }
            }
        }
    }
}
