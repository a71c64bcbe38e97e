/*
 * Pair of float items forming a range, held in Floats with the lower bound first and the upper
 * second. It copies their current values to and from a ValueBettweenStore as start and end.
 * Float.Check uses the pair's order to keep the two bounds from crossing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VM.Core;

namespace Apps.XmlParser.ParamTab
{
    public class FloatBettween : ValueBettween
    {
        public List<object> Floats;
        public List<object> FloatsA
        {
            get { return Floats; }
            set
            {
                if (Floats != value)
                {
                    Floats = value;
                }
                // The notification is raised even when the same list is assigned again.
                OnPropertyChanged("FloatsA");
            }
        }

        public double MinValue;
        public double MaxValue;
        public double IncValue = 1;
        public double CurValue;
        public int DecimalDigits = 2;
        public double DefaultValue;

        public double DefaultValueA
        {
            get
            {
                return DefaultValue;
            }
            set
            {
                DefaultValue = value;
            }
        }

        /// <summary>
        /// Unlike IncValueA and DecimalDigitsA, the default, min and max setters raise no
        /// notification.
        /// </summary>
        public double MinValueA
        {
            get
            {
                return MinValue;
            }
            set
            {
                MinValue = value;
            }
        }

        public double MaxValueA
        {
            get
            {
                return MaxValue;
            }
            set
            {
                MaxValue = value;
            }
        }

        public double IncValueA
        {
            get
            {
                return IncValue;
            }
            set
            {
                IncValue = value;
                OnPropertyChanged("IncValueA");
            }
        }

        public int DecimalDigitsA
        {
            get
            {
                return DecimalDigits;
            }
            set
            {
                DecimalDigits = value;
                OnPropertyChanged("DecimalDigitsA");
            }
        }

        public override IList<object> GetSubChildren()
        {
            return Floats;
        }

        internal override void SetValueToStore(ValueBettweenStore dataStore)
        {
            // Copies the first two children's fields directly; both must be Float items, or the
            // cast gives null and the access throws.
            dataStore.start = (SubChildren[0] as Float).CurValue;
            dataStore.end = (SubChildren[1] as Float).CurValue;
        }

        /// <summary>
        /// Writing the fields directly skips Float's rounding, notification and isInitValue, so
        /// Float.Check reads a restored upper bound from stored data instead of taking its field
        /// value.
        /// </summary>
        internal override void GetValueToStore(ValueBettweenStore store)
        {
            (SubChildren[0] as Float).CurValue = (double)store.start;
            (SubChildren[1] as Float).CurValue = (double)store.end;
        }
    }
}
