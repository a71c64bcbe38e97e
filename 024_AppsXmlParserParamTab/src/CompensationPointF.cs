/*
 * Extends the three-value point with a compensation object read as a whole under Name, then
 * refreshes each child value. GetParamUnit stores that object first and then walks up to the first
 * three children. It names any unnamed child from this node's NameA with .X, .Y or .R, and stops
 * at the first child that returns -1, copying that child's non-Normal state onto this node.
 */
using Apps.Data;
using Apps.BaseData;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 补偿坐标
    /// </summary>
    public class CompensationPointF : PointF
    {
        /// <summary>
        /// A placeholder until GetParamUnit replaces it with the value read under Name.
        /// </summary>
        object Compensation = new object();
        /// <summary>补偿，可绑定UI使用</summary>
        public object CompensationA
        {
            get
            {
                return Compensation;
            }
            set
            {
                Compensation = value;
                OnPropertyChanged("CompensationA");
            }
        }
        /// <summary>获取参数(多个)</summary>
        /// <returns>0：成功, -1：失败</returns>
        public override int GetParamUnit()
        {
            // Fetched before the children are read; an exception here propagates to the caller,
            // because the method has no try block.
            CompensationA = Operation.GetPropertyValueByName(Name);
            NameValueItem param = null;

            // At least two children are needed; a one-item list skips the loop and the method
            // returns 0.
            if (Floats != null && Floats.Count > 1)
            {
                for (int i = 0; i < 3 && i < Floats.Count; i++)
                {
                    param = Floats[i] as NameValueItem;

                    // For example, NameA "Comp" gives "Comp.X", "Comp.Y" and "Comp.R"; a child
                    // that already has a name keeps it.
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
                            // Children after the failing one are not read, and values already read
                            // stay as they are.
                            return flag;
                        }
                    }
                }
            }

            return 0;
        }

        //设置子控件状态
        void SetChildState(ItemState itemState)
        {
            // Only a non-Normal state is copied, so this never downgrades the node back to Normal.
            if (itemState != ItemState.Normal)
                MyItemState = itemState;
        }
    }
}
