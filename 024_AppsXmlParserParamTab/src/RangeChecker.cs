/*
 * Checks that a text value parses as a number within the bounds Params[0] and Params[1]; otherwise
 * it throws an exception carrying the target's name.
 */
using System;

namespace Apps.XmlParser.ParamTab
{
    public class RangeChecker:IChecker
    {
        public void Check(object[] Params, string Value, string TargetName)
        {
            if (Params.Length < 2)
                throw new Exception(TargetName + "参数错误");
            double curVal;
            double l = Convert.ToDouble(Params[0]), h = Convert.ToDouble(Params[1]);
            if (double.TryParse(Value, out curVal))
            {
                // Bounds are inclusive with a 1e-8 tolerance: with the range (0,10), 10.000000001
                // passes and 10.0001 throws.
                if (l - curVal > 0.00000001 || curVal - h > 0.00000001)
                {
                    string err = TargetName +" :"+ Value + "参数越界(" + l.ToString() + "," + h.ToString() + ")！";
                    throw new Exception(err);
                }
            }
            else
            {
                throw new Exception(TargetName + "参数错误");
            }
        }
    }
}
