// Stand-in for the vision platform's VM.Core.VmIOCollection: the inputs or the outputs of a
// module, looked up by name (leaf IOs at any depth included).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VM.Core
{
    public class VmIOCollection : ObservableCollection<VmIO>
    {
        public VmIOCollection()
        {
        }

        public VmIOCollection(IEnumerable<VmIO> ios)
            : base(ios)
        {
        }

        /// <summary>Every IO and child IO, those the predicate accepts (all for null).</summary>
        public List<VmIO> GetAllIO(System.Func<VmIO, bool> predicate = null)
        {
            return All(this).Where(p => predicate == null || predicate(p)).ToList();
        }

        public List<VmIO> GetAllLeafIO(System.Func<VmIO, bool> predicate = null)
        {
            return GetAllIO(predicate).Where(p => p.IsLeafNode).ToList();
        }

        public List<VmIO> GetAllTrunkIO(System.Func<VmIO, bool> predicate = null)
        {
            return GetAllIO(predicate).Where(p => !p.IsLeafNode).ToList();
        }

        public VmIO GetIO(string name)
        {
            return this.FirstOrDefault(p => p.Name == name);
        }

        public VmIO GetLeafIO(string name)
        {
            return GetAllLeafIO().FirstOrDefault(p => p.Name == name);
        }

        private static IEnumerable<VmIO> All(IEnumerable<VmIO> ios)
        {
            foreach (VmIO io in ios)
            {
                yield return io;
                foreach (VmIO child in All(io.Childs))
                {
                    yield return child;
                }
            }
        }
    }
}
