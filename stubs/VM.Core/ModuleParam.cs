// Stand-in for the vision platform's VM.Core.ModuleParam: a module's parameters on the vision
// server, as text and as bytes, with the file of its parameter tabs (XmlPath) and a slot for the
// tab object model the tabs build (Data). With no server, a text read answers an empty string
// (nothing set), a byte read nothing, and writes are refused.
using VMControls.BaseInterface;
using VMControls.Interface;
using VM.PlatformSDKCS;

namespace VM.Core
{
    public class ModuleParam : IParamsConfig, IParent
    {
        public ModuleParam(VmModule module)
        {
            Parent = module;
        }

        public object Data { get; set; }

        public object Parent { get; }

        public string XmlPath
        {
            get
            {
                var module = Parent as VmModule;
                return module == null ? null : module.ModuleDir + "\\" + module.ModuleTypeName + "AlgorithmTab.xml";
            }
        }

        public string this[string key]
        {
            get { return string.Empty; }
            set { throw new VmException(ModuleManager.NotConnected); }
        }

        byte[] IUserBytesData.this[string key]
        {
            get { return null; }
            set { throw new VmException(ModuleManager.NotConnected); }
        }
    }
}
