using System.Collections.Generic;
using System.Linq;
using Apps.XmlParser.ParamTab;
using VM.Core;
using VMControls.Interface;

namespace Apps.XmlParser
{
    /// <summary>
    /// One value of a display object: a fixed Value, or the module output(s) named by Mapping
    /// ("Output" of the owner, "ID Name.Output" of another module).
    /// </summary>
    public class Feature : FeatureBase
    {
        public override string ValueA
        {
            get => Value;
            set
            {
                if (Value != value)
                {
                    Value = value;
                    SaveValue(value, (GetParentNode() as Object)?.NameA);
                    InitVmIOs();
                    OnPropertyChanged("ValueA");
                }
            }
        }

        public void SetMapping(string mapping)
        {
            MappingA = mapping;
        }

        /// <summary>The value text with the module's display name put in.</summary>
        protected override void RefreshParseValue()
        {
            ParsedValue = ValueA?.Replace(MODULE_DISPLAY_NAME, (Owner as IVmModule)?.Name);
        }

        public override VmModule GetModuleByNodeID(int nodeID)
        {
            return VmSolution.Instance?.Modules?.FirstOrDefault(p => p.ID == nodeID);
        }

        public override VmIO GetOutputFilter(object node, string mapValue)
        {
            return (node as VmModule)?.GetIO(mapValue);
        }

        /// <summary>
        /// After a paste the mapping names the copied modules: "ID Name" of each pasted source
        /// module becomes "ID Name" of its copy.
        /// </summary>
        public void PasteFeature(Dictionary<object, object> srcReplace)
        {
            string mapping = Mapping;
            foreach (var pair in srcReplace)
            {
                if (pair.Key is IVmModule oldModule && pair.Value is IVmModule newModule && mapping != null)
                {
                    mapping = mapping.Replace($"{oldModule.ID} {oldModule.Name}.", $"{newModule.ID} {newModule.Name}.");
                }
            }
            MappingA = mapping;
        }
    }
}
