/*
 * Represents a point as three child Float nodes for X, Y and R. The constructor builds them with
 * ranges -9999..9999, -9999..9999 and -360..360, a step of 0.001 and three decimals, and gives
 * each one this node as its parent. SetParamUnit and GetParamUnit pass the work to the children in
 * order; first they name any unnamed child after this node's NameA with .X, .Y or .R. Both stop at
 * the first child that returns -1, after copying its non-Normal state here. SubChildren applies
 * the same naming before it returns the list.
 */
using System.Collections.Generic;

using Apps.Data;
using Apps.Localization;
using VM.Controls;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// PointF
    /// </summary>
    public class PointF : NameValueItem, ISubChild, ISubInfoCollection
    {
        /// <summary>最小值</summary>
        public double MinValue;
        /// <summary>最大值</summary>
        public double MaxValue;
        /// <summary>当前值, 与ComboBox绑定</summary>
        public double CurValue;
        /// <summary>默认值</summary>
        public double DefaultValue;

        /// <summary>点集：外接Float控件</summary>
        public List<object> Floats;

        /// <summary>点击增加减少值</summary>
        public double IncValue = 1;
        /// <summary>小数位数</summary>
        public int DecimalDigits = 3;
        /// <summary>构造函数</summary>
        public PointF()
        {
            // Index order matters: the loops below name index 0 as X, index 1 as Y and index 2 as
            // R.
            Floats = new List<object>();
            Floats.Add(new Float() { MinValue = -9999, MaxValue = 9999, IncValue = 0.001, DecimalDigits = 3 });
            Floats.Add(new Float() { MinValue = -9999, MaxValue = 9999, IncValue = 0.001, DecimalDigits = 3 });
            // The third child takes an angle-sized range, -360..360, unlike X and Y.
            Floats.Add(new Float() { MinValue = -360, MaxValue = 360, IncValue = 0.001, DecimalDigits = 3 });


            // Each child is parented right after construction; a list assigned later through
            // FloatsA is not parented by this class.
            foreach (var t in Floats)
            {
                (t as Float).SetParentNode(this);
            }
        }
        /// <summary>Floats，可绑定UI使用</summary>
        public List<object> FloatsA
        {
            get { return Floats; }
            set
            {
                if (Floats != value)
                {
                    Floats = value;
                }
                // Raised even when the same list is assigned; the new list's children keep
                // whatever parent they had.
                OnPropertyChanged("FloatsA");
            }
        }
        /// <summary>当前值, 可绑定UI使用</summary>
        public double CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                // Notifies on every set.
                CurValue = value;
                OnPropertyChanged("CurValueA");
            }
        }
        /// <summary>默认值, 可绑定UI使用</summary>
        public double DefaultValueA
        {
            get
            {
                return DefaultValue;
            }
            set
            {
                // Unlike CurValueA and IncValueA, this setter and the min and max setters raise no
                // notice, so bound views see the change only after some other refresh.
                DefaultValue = value;
            }
        }
        /// <summary>最小值，可绑定UI使用</summary>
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
        /// <summary>最大值，可绑定UI使用</summary>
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
        /// <summary>點击增加减少值,可绑定UI使用</summary>
        public double IncValueA
        {
            get { return IncValue; }
            set
            {
                IncValue = value;
                // Changes the step for this node only; the three children keep their own 0.001.
                OnPropertyChanged("IncValueA");
            }
        }
        /// <summary>小数位数，可绑定UI使用</summary>
        public int DecimalDigitsA
        {
            get { return DecimalDigits; }
            set
            {
                DecimalDigits = value;
                OnPropertyChanged("DecimalDigitsA");
            }
        }
        /// <summary>值, 作为NameValueItem对象供UI使用</summary>
        public override string Value
        {
            get
            {
                return CurValueA.ToString();
            }
            set
            {
                // double.Parse uses the current culture and throws for empty or non-numeric text,
                // so "1.5" can fail where the decimal separator is a comma.
                CurValueA = double.Parse(value);
            }
        }
        /// <summary>设置参数(多个)</summary>
        /// <returns>0：成功, -1：失败</returns>
        public override int SetParamUnit()
        {
            NameValueItem param = null;
            // Reset before writing; GetParamUnit below does not reset, so a read keeps any earlier
            // non-Normal state.
            MyItemState = ItemState.Normal;

            // At least two children are needed: a one-item list skips the loop and returns 0.
            if (Floats != null && Floats.Count > 1)
            {
                // At most three children are written; a fourth is still listed in SubChildren but
                // never sent.
                for (int i = 0; i < 3 && i < Floats.Count; i++)
                {
                    param = Floats[i] as NameValueItem;

                    // Naming comes before the child's own SetParamUnit, so that call sees the
                    // derived name; for example, NameA "Pt" gives "Pt.X", "Pt.Y" and "Pt.R".
                    if (string.IsNullOrEmpty(param.NameA))
                    {
                        switch (i)
                        {
                            case 0:
                                param.NameA = NameA + ".X";
                                break;
                            case 1:
                                param.NameA = NameA + ".Y";
                                break;
                            case 2:
                                param.NameA = NameA + ".R";
                                break;
                        }
                    }

                    if (param != null)
                    {
                        int flag = param.SetParamUnit();
                        if (flag == -1)
                        {
                            SetChildState(param.MyItemState);
                            // If Y fails, R is not written, and X, already written, stays written.
                            return flag;
                        }
                    }
                }
            }

            // 0 is also returned when no child was visited.
            return 0;
        }

        //设置子控件状态
        void SetChildState(ItemState itemState)
        {
            // A Normal state is never copied, so a failure recorded here is not cleared by this
            // method.
            if (itemState != ItemState.Normal)
                MyItemState = itemState;
        }
        /// <summary>获取该参数节点的值</summary>
        public override int GetParamUnit()
        {
            NameValueItem param = null;

            if (Floats != null && Floats.Count > 1)
            {
                for (int i = 0; i < 3 && i < Floats.Count; i++)
                {
                    param = Floats[i] as NameValueItem;

                    // The same naming as in SetParamUnit, so either call can come first.
                    if (string.IsNullOrEmpty(param.NameA))
                    {
                        switch (i)
                        {
                            case 0:
                                param.NameA = NameA + ".X";
                                break;
                            case 1:
                                param.NameA = NameA + ".Y";
                                break;
                            case 2:
                                param.NameA = NameA + ".R";
                                break;
                        }
                    }

                    if (param != null)
                    {
                        int flag = param.GetParamUnit();
                        if (flag == -1)
                        {
                            SetChildState(param.MyItemState);
                            // The children after the failing one are not read.
                            return flag;
                        }
                    }
                }
            }

            return 0;
        }
        /// <summary>根据名字返回元素节点</summary>
        /// <param name="name">名字</param>
        /// <returns>元素节点</returns>
        public NameValueItem GetChildByName(string name)
        {
            if (Floats == null) return null;
            foreach (var item in Floats)
            {
                NameValueItem child = item as NameValueItem;
                // The match uses Name, not NameA; non-NameValueItem entries are skipped, and the
                // first match wins.
                if (child != null && child.Name == name) return child;
            }
            return null;
        }

        /// <summary>获取Float子节点</summary>
        public IList<object> SubChildren
        {
            get
            {
                if (Floats != null && Floats.Count > 1)
                {
                    for (int i = 0; i < 3 && i < Floats.Count; i++)
                    {
                        NameValueItem param = Floats[i] as NameValueItem;

                        // Reading SubChildren can assign names to children, so binding the list
                        // alone is enough to name them.
                        if (string.IsNullOrEmpty(param.NameA))
                        {
                            switch (i)
                            {
                                case 0:
                                    param.NameA = NameA + ".X";
                                    break;
                                case 1:
                                    param.NameA = NameA + ".Y";
                                    break;
                                case 2:
                                    param.NameA = NameA + ".R";
                                    break;
                            }
                        }
                    }
                }

                // Returns the list itself, not a copy, including any entries past index 2.
                return Floats;
            }
        }
    }
}
