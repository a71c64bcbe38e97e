using System;

namespace Frontend.Base.Interface
{
    /// <summary>
    /// A value the host offers for binding: a module output, parameter or global variable, or a
    /// host action (then Value is the delegate or command).
    /// </summary>
    public interface IDataSource
    {
        object Value { get; }

        /// <summary>Raised when Value changes; screen controls listen through WeakEventManager.</summary>
        event EventHandler ValueChanged;

        /// <summary>The source's name within its node.</summary>
        string FilterName { get; }

        /// <summary>ID of the module (node) that holds the source; 13000 is the global variables.</summary>
        int NodeId { get; }

        /// <summary>Value type text: "int", "float", "string", "image", ...</summary>
        string Type { get; }
    }
}
