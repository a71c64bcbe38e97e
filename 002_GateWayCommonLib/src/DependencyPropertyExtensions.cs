/*
 * Finds a WPF DependencyProperty by the name of a public static field, searching the object's
 * runtime type and then each base type in turn. Null comes back when no class in the chain has a
 * non-null field of that name.
 */
using System;
using System.Reflection;
using System.Windows;

namespace LanvoTo.Models
{
    public static class DependencyPropertyExtensions
    {
        public static DependencyProperty GetDependencyProperty<T>(this T source, string dpName) where T : class
        {
            return GetDependencyProperty(source.GetType(), dpName);
        }

        private static DependencyProperty GetDependencyProperty(Type type, string name)
        {
            while (true)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.Public);
                // A field that exists but holds null does not end the search; the loop moves on to
                // the base type.
                DependencyProperty property = (field != null) ? (DependencyProperty)field.GetValue(null) : null;
                if (property != null)
                {
                    return property;
                }
                if (type.BaseType == null)
                {
                    return null;
                }
                type = type.BaseType;
            }
        }
    }
}
