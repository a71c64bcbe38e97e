/*
 * Checks that Value parses as a number within the inclusive range Params[0] to Params[1], with a
 * tolerance of 1e-8. It throws an Exception with a message for too few parameters, for unparsable
 * text and for a value out of range.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GateWay.XmlParser.ParamTab
{
    public class RangeChecker:IChecker
    {
        public void Check(object[] Params, string Value, string TargetName)
        {
            if (Params.Length < 2)
                throw new Exception(TargetName + "参数错误");
            double curVal;
            double low = Convert.ToDouble(Params[0]), high = Convert.ToDouble(Params[1]);
            // double.TryParse uses the current culture, so the decimal separator must follow it.
            if (double.TryParse(Value, out curVal))
            {
                // With a range of 0 to 10, the value 10.000000001 passes because it exceeds the
                // limit by less than 1e-8, while 10.1 fails.
                if (low - curVal > 0.00000001 || curVal - high > 0.00000001)
                {
                    string err = TargetName +" :"+ Value + "参数越界(" + low.ToString() + "," + high.ToString() + ")！";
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
