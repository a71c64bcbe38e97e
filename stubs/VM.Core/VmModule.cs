// Stand-in for the vision platform's VM.Core.VmModule: a module of the solution, its inputs and
// outputs, parameters and user data. With no platform no module is loaded or run: modules exist
// only as their creators make them, with empty IO lists, and asking one to run is refused.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VM.PlatformSDKCS;
using VMControls.BaseInterface;
using VMControls.Interface;

namespace VM.Core
{
    public class VmModule : VmFrameTreeBase, IVmModule, IVmFullPath, IUserData
    {
        /// <summary>Names of the time-stamp outputs every module has; they are never offered as sources.</summary>
        public static string[] fTimeStamp = new string[0];

        public VmModule()
        {
            Params = new ModuleParam(this);
        }

        public uint ID { get; set; }
        public string StrModuleName { get; set; }
        public string ModuleTypeName { get; set; }
        public string ModuleDir { get; set; }
        public uint ExecuteCount { get; set; }
        public int SubscribeCount { get; set; }
        public bool IsEmpty { get; set; }
        /// <summary>Whether the module makes its inputs and outputs as it is configured.</summary>
        public bool IsDynamicModu { get; set; }
        public VmModule Parent { get; set; }
        public VmModule Root { get; set; }
        public ModuleParam Params { get; }
        public VmIOCollection Inputs { get; } = new VmIOCollection();
        public VmIOCollection Outputs { get; } = new VmIOCollection();
        public List<VmModule> NextModules { get; } = new List<VmModule>();
        public List<VmModule> PreModules { get; } = new List<VmModule>();
        public ModuleUserData UserData { get; } = new ModuleUserData();
        public ModuleUserData InnerUserData { get; } = new ModuleUserData();
        public ParamSubManager ParamSubManager { get; } = new ParamSubManager();

        public override string FullName
        {
            get { return Parent == null ? Name : Parent.FullName + "." + Name; }
        }

        public string FullPath
        {
            get { return FullName; }
        }

        /// <summary>An input or output by name; a module set also finds its modules.</summary>
        public override object this[string name]
        {
            get { return GetIO(name); }
        }

        byte[] IUserData.this[string key]
        {
            get { return UserData[key]; }
            set { UserData[key] = value; }
        }

        object IVmModule.Root => Root;
        object IVmModule.Parent => Parent;
        IParamsConfig IVmModule.Params => Params;
        IEnumerable IVmModule.Inputs => Inputs;
        IEnumerable IVmModule.Outputs => Outputs;
        /// <summary>No module is loaded on a platform, so none is ready to run.</summary>
        bool IVmModule.IsReady => false;
        public event System.EventHandler ModuleParamChanged;
        IEnumerable IVmModule.NextModules => NextModules;
        IUserData IVmModule.UserData => UserData;
        IUserData IVmModule.InnerUserData => InnerUserData;

        public VmIO GetIO(string name)
        {
            return Inputs.GetIO(name) ?? Outputs.GetIO(name);
        }

        public VmIO GetInputIOWithLeafByName(string name)
        {
            return Inputs.GetAllIO().FirstOrDefault(p => p.Name == name);
        }

        public VmIO GetOutputIOWithLeafByName(string name)
        {
            return Outputs.GetAllIO().FirstOrDefault(p => p.Name == name);
        }

        /// <summary>The outputs (leaves included) of the modules before this one that have the name.</summary>
        public IList GetFrontIOWithLeafItemsByName(string name)
        {
            return PreModules.SelectMany(p => p.Outputs.GetAllIO(io => io.Name == name)).ToList();
        }

        public IList GetPreModules()
        {
            return PreModules;
        }

        public void RemoveIo(string side, VmIO io)
        {
            (side == "Input" ? Inputs : Outputs).Remove(io);
        }

        public void LoadModuleRelateIO()
        {
        }

        public void ReFlashReadyState()
        {
        }

        public void ResetParam()
        {
            throw new VmException(ModuleManager.NotConnected);
        }

        public void Run()
        {
            throw new VmException(ModuleManager.NotConnected);
        }
    }
}
