// Stand-in for the vision platform's VM.Core.VmIO: an input or output of a module, with its
// children (the parts of a combined value) and its binding to another IO. With no platform no
// module runs, so an IO holds no values.
using System;
using System.Collections;
using System.Collections.Generic;
using VMControls.Interface;
using VMControls.BaseInterface;

namespace VM.Core
{
    public class VmIO : VmFrameTreeBase, IVmIO, ITypeName, IDisposable
    {
        public string CustomName { get; set; }
        public string TypeName { get; set; }
        public object Tag { get; set; }
        public IEnumerable Value { get; set; }
        public object Parent { get; set; }
        public VmModule Root { get; set; }
        public List<VmIO> Childs { get; } = new List<VmIO>();
        public bool IsOutput { get; set; }
        public bool IsResultShow { get; set; }
        public bool CustomVisibleA { get; set; } = true;
        public bool Visible { get; set; } = true;
        public VmIO RelateIO { get; set; }
        public VmIO RelateIndex { get; set; }
        public int Index { get; set; }
        public bool CanSubscribeA { get; set; } = true;
        public bool IsPrivate { get; set; }
        public string SubscriptionInfo { get; set; }

        /// <summary>Raised with the IO's values after each run of its module.</summary>
        public event EventHandler<ValueEventArgs> ValueChanged;

        public IList Children
        {
            get { return Childs; }
        }

        public bool IsLeafNode
        {
            get { return Childs.Count == 0; }
        }

        /// <summary>"Module.IO", as a subscription names it.</summary>
        public string ModulePathName
        {
            get { return Root?.Name + "." + Name; }
        }

        public override string FullName
        {
            get { return Root?.FullName + "." + Name; }
        }

        IVmModule IVmIO.Owner
        {
            get { return Root; }
        }

        public string GetSubscriptionInfo()
        {
            return SubscriptionInfo;
        }

        /// <summary>The value of a run at an index (-1 all of them); none without a platform.</summary>
        public object GetValue(uint executeCount, int index, Dictionary<string, string> customConfig = null)
        {
            return null;
        }

        public int GetValueCount()
        {
            return 0;
        }

        public void RemoveSelf()
        {
            (Parent as VmIO)?.Childs.Remove(this);
            Root?.Inputs.Remove(this);
            Root?.Outputs.Remove(this);
        }

        /// <summary>Takes the IO out of its module.</summary>
        public void Dispose()
        {
            RemoveSelf();
        }

        public void UnBindingGlobalVariable()
        {
            Tag = null;
        }
    }
}
