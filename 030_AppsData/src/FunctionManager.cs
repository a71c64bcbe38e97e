using System;
using System.Collections.Generic;

namespace Apps.Data
{
    /// <summary>
    /// Functions registered by name, so that one part runs what another part provides (a
    /// parameter page asks for the global camera settings, for example). Executing a name that
    /// nothing registered does nothing.
    /// </summary>
    public class FunctionManager
    {
        static readonly Dictionary<string, Action> functions = new Dictionary<string, Action>();

        /// <summary>Registers the function under the name, in place of any registered before.</summary>
        public static void Register(string name, Action function)
        {
            lock (functions)
                functions[name] = function;
        }

        public static void UnRegister(string name)
        {
            lock (functions)
                functions.Remove(name);
        }

        public static void Execute(string name)
        {
            Action function;
            lock (functions)
                functions.TryGetValue(name, out function);
            function?.Invoke();
        }
    }

    /// <summary>The camera and light functions (GetCamera, GetCameraParam, GetLight, ...), in the same table of names.</summary>
    public class FunctionCameraManager : FunctionManager
    {
    }
}
