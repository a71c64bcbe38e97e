// Stand-in for the vision platform's VMControls.Interface.IUpdateItemRoot: a module's parameter tabs, which the platform updates when modules, IOs or subscriptions change.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace VMControls.Interface
{
    public interface IUpdateItemRoot
    {
        void UpdateRootItem(string key);

        void UpdatDynamicIO(string name);

        void UpdateRunParamBind(string moduleName, Dictionary<object, object> moduleMap);

        void UpdateRunParamStatus(IList<string> comNames);

        void UpdateRunParamSubscribe(string paramName, string newSubscribe);

        void UpdateSingleParamBind(object oldModule, object newModule);

        IList<ISubParam> GetAllRunParamBind(string moduleName);

        void DeleteRunParamBind(object module, object curModule, Expression<Action<object>> expression);
    }
}
