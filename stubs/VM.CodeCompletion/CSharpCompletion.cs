// Stand-in for the vision platform's CSharpCompletion (VM.CodeCompletion, not served): the names a
// C# script can use from its referenced assemblies, found by reflection over their public types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VM.CodeCompletion
{
    public class CSharpCompletion
    {
        private readonly List<Assembly> assemblies;

        public CSharpCompletion(IEnumerable<Assembly> assemblies)
        {
            this.assemblies = new List<Assembly>(assemblies);
        }

        /// <summary>Loads the assembly file and offers its names too; safe to call from several threads at once.</summary>
        public void AddAssembly(string path)
        {
            Assembly assembly = Assembly.LoadFrom(path);
            lock (assemblies)
                assemblies.Add(assembly);
        }

        /// <summary>
        /// The names that complete a word: for "Con" the types of every namespace and the top namespaces starting so; for
        /// "Console.Wr" the public members of type Console starting with "Wr"; for "System.Te"
        /// the types and child namespaces of namespace System starting with "Te".
        /// </summary>
        public List<string> GetCompletions(string word)
        {
            int dot = word.LastIndexOf('.');
            string qualifier = dot < 0 ? "" : word.Substring(0, dot);
            string prefix = word.Substring(dot + 1);
            Assembly[] current;
            lock (assemblies)
                current = assemblies.ToArray();
            SortedSet<string> names = new SortedSet<string>(StringComparer.Ordinal);
            foreach (Type type in current.Distinct().SelectMany(PublicTypes))
            {
                string ns = type.Namespace ?? "";
                if (qualifier.Length == 0)
                {
                    names.Add(TypeName(type));
                    names.Add(ns.Split('.')[0]);
                }
                else if (ns == qualifier)
                    names.Add(TypeName(type));
                else if (ns.StartsWith(qualifier + ".", StringComparison.Ordinal))
                    names.Add(ns.Substring(qualifier.Length + 1).Split('.')[0]);
                if (qualifier.Length > 0 && (TypeName(type) == qualifier || type.FullName == qualifier))
                {
                    foreach (MemberInfo member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                    {
                        if (member is ConstructorInfo || (member is MethodInfo method && method.IsSpecialName))
                            continue;
                        names.Add(member.Name);
                    }
                }
            }
            return names.Where(n => n.Length > 0 && n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static string TypeName(Type type)
        {
            int tick = type.Name.IndexOf('`');
            return tick < 0 ? type.Name : type.Name.Substring(0, tick);
        }

        private static IEnumerable<Type> PublicTypes(Assembly assembly)
        {
            try
            {
                // A facade such as mscorlib.dll only forwards its types to the runtime's own
                // assemblies; those forwarded to an assembly that is not here are left out.
                Type[] forwarded;
                try
                {
                    forwarded = assembly.GetForwardedTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    forwarded = e.Types;
                }
                return assembly.GetExportedTypes().Concat(forwarded.Where(t => t != null && t.IsVisible)).ToArray();
            }
            catch (Exception)
            {
                // An assembly whose own references cannot be loaded offers no names.
                return Type.EmptyTypes;
            }
        }
    }
}
