// Stand-in for the WPF designer's creation tool and load settings (ICSharpCode.WpfDesign.Designer,
// not served).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ICSharpCode.WpfDesign.Designer.Services
{
    /// <summary>The tool that places a new object of a type where the surface is clicked.</summary>
    public class CreateComponentTool : ITool
    {
        public CreateComponentTool(Type componentType)
        {
            ComponentType = componentType;
        }

        public Type ComponentType { get; }
    }
}

namespace ICSharpCode.WpfDesign.Designer.Xaml
{
    public class XamlLoadSettings
    {
        /// <summary>The first one is the assembly of clr-namespaces that name no assembly.</summary>
        public List<Assembly> DesignerAssemblies { get; } = new List<Assembly>();
    }
}
