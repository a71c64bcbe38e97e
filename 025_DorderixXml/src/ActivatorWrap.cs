using System;
using System.Collections;
using System.Reflection;

namespace Dorderix.Util
{
    /// <summary>
    /// Creates objects from a full type name, as XML names operation classes: the public types of
    /// every assembly the program has loaded, and of each one it loads later.
    /// </summary>
    public static class ActivatorWrap
    {
        /// <summary>Full type name to Type; the first type of a name wins.</summary>
        public static Hashtable TypeTable = new Hashtable();

        /// <summary>When set, a caller skips a type name that TypeTable lacks instead of throwing.</summary>
        public static bool IgnoreUnknown = false;

        static ActivatorWrap()
        {
            AppDomain.CurrentDomain.AssemblyLoad += (sender, e) => AddTypes(e.LoadedAssembly);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                AddTypes(assembly);
        }

        private static void AddTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            lock (TypeTable)
            {
                foreach (Type type in types)
                {
                    if (type != null && type.IsPublic && !TypeTable.ContainsKey(type.FullName))
                        TypeTable.Add(type.FullName, type);
                }
            }
        }

        /// <summary>
        /// Loads the assembly file (isSafe false: with UnsafeLoadFrom, as a file from another
        /// machine) and adds its public types to TypeTable, also when it was loaded before.
        /// </summary>
        public static Assembly LoadAssembly(string path, bool isSafe)
        {
            Assembly assembly = isSafe ? Assembly.LoadFrom(path) : Assembly.UnsafeLoadFrom(path);
            AddTypes(assembly);
            return assembly;
        }

        /// <summary>
        /// Creates the type of that full name with the constructor that takes args; an unknown
        /// name throws.
        /// </summary>
        public static object CreateInstance(string typeName, params object[] args)
        {
            Type type = (Type)TypeTable[typeName];
            if (type == null)
                throw new Exception("Unknown type: " + typeName);
            return Activator.CreateInstance(type, args);
        }

        /// <summary>Creates the type with the constructor that takes args, as a tool's module class.</summary>
        public static object CreateInstance(Type type, params object[] args)
        {
            return Activator.CreateInstance(type, args);
        }
    }
}
