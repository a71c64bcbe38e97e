// Stand-in for the vision platform's VMControls.Interface.IVmModule: a module of the solution as the parameter tabs see it.
using System;
using System.Collections;
using VMControls.BaseInterface;

namespace VMControls.Interface
{
    public interface IVmModule
    {
        uint ID { get; }

        string Name { get; }

        string ModuleDir { get; }

        string ModuleTypeName { get; }

        uint ExecuteCount { get; }

        /// <summary>How many display objects of other modules show this module's results.</summary>
        int SubscribeCount { get; set; }

        object Root { get; }

        /// <summary>The module set (procedure, group or the solution) that holds this module.</summary>
        object Parent { get; }

        IParamsConfig Params { get; }

        IEnumerable Inputs { get; }

        IEnumerable Outputs { get; }

        /// <summary>Whether the module has what it needs to run.</summary>
        bool IsReady { get; }

        /// <summary>Raised when the module's parameters change on the platform.</summary>
        event EventHandler ModuleParamChanged;

        IEnumerable NextModules { get; }

        IUserData UserData { get; }

        IUserData InnerUserData { get; }
    }
}
