/*
 * Contract for triggers: fire on an object, re-fire, check property names, list setters.
 */
using System.Collections.Generic;

namespace GateWay.XmlParser.ParamTab
{
    public interface ITrigger
    {
        void ReOnTrigger();

        void OnTrigger(object obj);

        bool CheckProperty(string proName);

        List<object> GetSetters();
    }
}
