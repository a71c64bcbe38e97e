// Stand-in for the vision platform's user data of a module: bytes kept with the module by name
// (saved with the solution on the platform; here kept for the session).
using System.Collections.Generic;
using VMControls.BaseInterface;

namespace VM.Core
{
    public class ModuleUserData : IUserData
    {
        private readonly Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();

        public byte[] this[string key]
        {
            get
            {
                byte[] value;
                return data.TryGetValue(key, out value) ? value : null;
            }
            set { data[key] = value; }
        }
    }
}
