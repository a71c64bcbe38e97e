/*
 * Describes one byte-rule parameter: the byte order it reads, the comparison choices allowed for
 * its value type, and an editable start/end byte range. ReceiveByte reads OrderTypeA and
 * GetByteMinMaxInt when it builds input rules. Changing the order or either end of the range
 * triggers the parameter's value-change handling.
 */
using GateWay.XmlParser.ParamTab;
using System.Collections.Generic;
using Apps.Localization;

namespace GateWayFramework
{
    public class ReceiveByteParamObject : ParamObject
    { 
        /// <summary>
        /// The DisplayNameA values are labels for the byte order, and ValueA values 1 to 4 are what
        /// OrderTypeA stores. A new list is built on each read.
        /// </summary>
        public List<EnumEntry> OrderTypes
        {
            get 
            {
                return new List<EnumEntry> 
                {
                    new EnumEntry { DisplayNameA = "ABCD", ValueA = 1 },
                    new EnumEntry { DisplayNameA = "BADC", ValueA = 2 },
                    new EnumEntry { DisplayNameA = "DCBA", ValueA = 3 },
                    new EnumEntry { DisplayNameA = "CDAB", ValueA = 4 },
                };
            }
        }
        /// <summary>
        /// Int fields get all six comparison choices, 0 to 5. Other types get only 0 to 2. For
        /// example, switching from int with "change to" (5) to string resets the comparison to 0
        /// (no comparison). CompareTypeA is announced in both cases so bound views refresh.
        /// </summary>
        public override void ChangeCompareType()
        {
            if (ValueTypeA == "int")
            {
                CompareStrValueTypes = new List<EnumEntry>
           {
               new EnumEntry { DisplayNameA = "Lang_NotCompare",ValueA = 0},
               new EnumEntry { DisplayNameA = "Lang_Equal",ValueA = 1 },
               new EnumEntry { DisplayNameA = "Lang_NotEqual", ValueA = 2 },
               new EnumEntry { DisplayNameA = "Lang_UpTrigger", ValueA = 3},
               new EnumEntry { DisplayNameA = "Lang_DownTrigger",ValueA = 4 },
               new EnumEntry { DisplayNameA = "Lang_ChangeTo", ValueA = 5 },
           };
            }
            else
            {
                CompareStrValueTypes = new List<EnumEntry>
           {
               new EnumEntry { DisplayNameA = "Lang_NotCompare",ValueA = 0},
               new EnumEntry { DisplayNameA = "Lang_Equal",ValueA = 1 },
               new EnumEntry { DisplayNameA = "Lang_NotEqual", ValueA = 2 }
           };
                if (this.CompareTypeA > 2)
                {
                    this.CompareTypeA = 0;
                }
            }

            this.OnPropertyChanged("CompareTypeA");
        }

        /// <summary>
        /// Starts at 1, which matches the first entry in OrderTypes.
        /// </summary>
        private int _orderType = 1;

        public int OrderTypeA
        {
            get
            {
                return _orderType;
            }
            set
            {
                if (value != _orderType)
                {
                    _orderType = value;
                    // Runs the value-change handling before notifying, and only when the value
                    // really changes.
                    this.ValueChangeExecute();
                    OnPropertyChanged("OrderTypeA");
                }
            }
        }

        /// <summary>
        /// Created on first read from ByteStartEndValue.
        /// </summary>
        private IntegerBettween _byteStartEndValue;
        public IntegerBettween ByteStartEndValue
        {
            get
            {
                if (this._byteStartEndValue == null)
                {
                    // The bounds are copied from StartInterMinMax at creation time, so later
                    // changes to StartInterMinMax do not reach this editor.
                    this._byteStartEndValue = new IntegerBettween()
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_StringLength"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_StringLength"),
                        MinValueA = this.StartInterMinMax.MinValue,
                        MaxValueA = this.StartInterMinMax.MaxValue,
                        IncValueA = 1,
                    };
                    this._byteStartEndValue.Integers = new List<object>();
                    Integer param = new Integer
                    {
                        MinValueA = this.StartInterMinMax.MinValue,
                        MaxValueA = this.StartInterMinMax.MaxValue,
                        CurValueA = 0,
                        IncValueA = 1,
                    };
                    param.OnCurValueChanged += Params_OnCurValueChanged;
                    this._byteStartEndValue.IntegersA.Add(param);
                    // The end value has a wide range of its own and starts at 1, so a new
                    // parameter covers start 0 to end 1.
                    Integer param2 = new Integer
                    {
                        MinValueA = -999999999,
                        MaxValueA = 999999999,
                        CurValueA = 1,
                        IncValueA = 1,
                    };
                    param2.OnCurValueChanged += Params_OnCurValueChanged;
                    this._byteStartEndValue.IntegersA.Add(param2);
                }
                return this._byteStartEndValue;
            }
        }
        /// <summary>
        /// Returns the current start and end as a two-element array, in that order.
        /// </summary>
        public int[] GetByteMinMaxInt()
        {
            return new int[] { 
                (ByteStartEndValue.Integers[0] as Integer).CurValueA,
                (ByteStartEndValue.Integers[1] as Integer).CurValueA
            };
        }
    }
}
