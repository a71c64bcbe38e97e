/*
 * A data set whose height is held in a field that starts at 345, the same as BaseHeight, and whose
 * setter raises a change notification for AddressHeightA.
 */
using GateWay.XmlUI.ParamTab;

namespace GateWay.XmlParser.ParamTab
{
    public class AddressDataSetA : AddressDataSetBase
    {
        public double AddressHeight = 345;
        public override double BaseHeight => 345;

        public override double AddressHeightA {
            get
            {
                return AddressHeight;
            }
            set
            {
                AddressHeight = value;
                OnPropertyChanged("AddressHeightA");
            }
        }
    }
}
