/*
 * Floating-point numeric parameter with range, step and precision settings. Assigned values are
 * rounded to DecimalDigits before they are stored, and Value converts to and from text. Check
 * validates text against the range through RangeChecker. When the item is one of the two bounds of
 * a FloatBettween, Check narrows that range so the lower bound cannot exceed the upper one and
 * vice versa.
 */
using System;
using VM.Core;
using VMControls.BaseInterface;

namespace Apps.XmlParser.ParamTab
{
    public class Float : ValueBase
    {
        /// <summary>
        /// 是否需要滑动条
        /// </summary>
        public bool NeedSliderA
        {
            get
            {
                return NeedSlider;
            }
            set
            {
                NeedSlider = value;
            }
        }

        /// <summary>
        /// 重载，类型
        /// </summary>
        public override String ComType { get; set; } = "float";

        public double MinValue;
        public double MaxValue;
        public double IncValue = 1;
        public double CurValue;
        public int DecimalDigits = 2;
        public double DefaultValue;
        public bool NeedSlider = true;

        /// <summary>
        /// 值接口
        /// </summary>
        public virtual double CurValueA
        {
            get
            {
                //OldValue为空时用CurValue补上，否则当前值不显示。
                if (String.IsNullOrEmpty(OldValue))
                {
                    OldValue = CurValue.ToString();
                }
                return CurValue;
            }
            set
            {
                if (CurValue != value)
                {
                    // Rounding happens after the comparison: with DecimalDigits 2, assigning
                    // 3.14159 stores 3.14. isInitValue records that a value has been assigned
                    // through this setter.
                    CurValue = Math.Round(value, DecimalDigits);
                    isInitValue = true;
                    OnPropertyChanged("CurValueA");
                }
            }
        }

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

        public double MinValueA
        {
            get
            {
                return MinValue;
            }
            set
            {
                MinValue = value;
                OnPropertyChanged("MinValueA");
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
                OnPropertyChanged("MaxValueA");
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

        public override string Value
        {
            get
            {
                // Reading CurValueA here also fills an empty OldValue. Conversion uses the current
                // culture, and Double.Parse throws for text it cannot read.
                return Convert.ToString(CurValueA);
            }

            set
            {
                CurValueA = Double.Parse(value);
            }
        }

        /// <summary>
        /// Set only by the CurValueA setter; Check uses it to decide whether the upper partner's
        /// value can be taken directly or must be read from stored data.
        /// </summary>
        private bool isInitValue = false;

        /// <summary>
        /// 重载，越界异常前端和后端都需要进行
        /// </summary> 

        public override void Check(NameValueItem parent, string value)
        {
            // Starts from this item's own range. With range 0..100 and a lower float at 20,
            // checking the upper float uses 20..100. Checking the lower float with an assigned
            // upper of 80 uses 0..80. A lower partner above MaxValue, or an upper partner below
            // min, leaves the bound unchanged.
            RangeChecker v = new RangeChecker();

            double min = MinValue;
            double max = MaxValue;
            if (parentNode is FloatBettween)
            {
                FloatBettween fb = parentNode as FloatBettween;

                if (fb.FloatsA.Count == 2)
                {
                    // Any index other than 1, including -1 when this item is not in the list, is
                    // handled as the lower bound.
                    int i = fb.FloatsA.IndexOf(this);

                    if (i == 1)
                    {
                        Float minFloat = fb.FloatsA[0] as Float;
                        if (minFloat.CurValueA <= MaxValue)
                        {
                            min = minFloat.CurValueA;
                        }
                    }
                    else
                    {
                        Float maxFloat = fb.FloatsA[1] as Float;
                        double maxValueTemp = 0;
                        if (maxFloat.isInitValue)
                        {
                            maxValueTemp = maxFloat.CurValueA;
                        }
                        else
                        {
                            try
                            {
                                // When the upper partner has not been set yet, its value is read
                                // from the parent item or from the tab's user string data. A parse
                                // failure leaves MaxValue.
                                IUserStringData data = (GetTopBaseNode() as AlgorithmTabRoot).UserStringData;
                                string valueTmp = null;
                                if (parent != null)
                                {
                                    valueTmp = parent.InnerGetStringParamValue(maxFloat.ComName);
                                }
                                else
                                {
                                    valueTmp = data[maxFloat.ComName];
                                }
                                if (!Double.TryParse(valueTmp, out maxValueTemp))
                                {
                                    maxValueTemp = MaxValue;
                                }
                            }
                            catch (Exception ex)
                            {
                                maxValueTemp = MaxValue;
                                Log.LogHelper.Error(ex.Message);
                            }
                        }
                        if (maxValueTemp >= min)
                        {
                            max = maxValueTemp;
                        }
                    }
                }
            }

            v.Check(new object[] { min, max }, value, this.DisplayNameA);
        }

        public override void Check(String value)
        {
            Check(null, value);
        }
        public void ValueChangedExecute()
        {
            ValueChangedCmdExecute();
        }
        protected override void ReSetCurValueA()
        {
            // Assigning DefaultValueA + 1 first forces a change, so the second assignment raises
            // the notification even when the value already equals the default: default 5 at value
            // 5 goes to 6 and then back to 5.
            CurValueA = DefaultValueA + 1;
            CurValueA = DefaultValueA;
        }

    }
}
