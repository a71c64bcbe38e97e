/*
 * Extends PointF with an edit command that is looked up by name: the property name is the point's
 * Name plus ".ConfigCommandA", fetched through Operation.GetPropertyValueByName.
 */
using Apps.Data;
using Apps.BaseData;
using VM.Core;
using Apps.BaseData;

namespace Apps.XmlParser.ParamTab
{
    public class BasePointF : PointF
    {
        public string EditCommandName;
        public object EditCommand;
        public string EditCommandNameA
        {
            get
            {
                return Name + ".ConfigCommandA";
            }
        }
        public object EditCommandA
        {
            get
            {
                return Operation.GetPropertyValueByName(EditCommandNameA);
            }

        }

        public override int GetParamUnit()
        {
            // Raising the change here makes bound views re-read EditCommandA each time the unit is
            // queried.
            OnPropertyChanged("EditCommandA");
            return base.GetParamUnit();
        }
    }
}
