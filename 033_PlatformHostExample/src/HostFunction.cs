using System;
using Frontend.Base.Interface;

namespace PlatformHostExample
{
    /// <summary>
    /// One of the functions the platform hands the designer in its "tool" group: its name and the
    /// delegate or command the designer casts Value to.
    /// </summary>
    public class HostFunction : IDataSource
    {
        public HostFunction(string filterName, object value)
        {
            FilterName = filterName;
            Value = value;
        }

        public object Value { get; }

        public string FilterName { get; }

        public int NodeId { get; }

        public string Type { get; }

        /// <summary>A function never changes.</summary>
        public event EventHandler ValueChanged { add { } remove { } }
    }
}
