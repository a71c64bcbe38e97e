using System;
using System.Reflection;
using System.Windows;

namespace GateWay.Util
{
    /// <summary>Detaches handlers from a closed element so it keeps no other object alive.</summary>
    public static class ReleaseHelper
    {
        /// <summary>
        /// Clears the handlers of every event the object's classes declare, and for a WPF element
        /// its routed and element events (Click, Loaded, ...).
        /// </summary>
        public static void RemoveEvents(object target)
        {
            if (target == null)
                return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (EventInfo info in type.GetEvents(flags))
                {
                    FieldInfo field = type.GetField(info.Name, flags);
                    if (field != null && typeof(Delegate).IsAssignableFrom(field.FieldType))
                        field.SetValue(target, null);
                }
            }
            if (target is UIElement)
            {
                object store = typeof(UIElement).GetField("EventHandlersStoreField", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
                store?.GetType().GetMethod("ClearValue", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(store, new[] { target });
            }
        }
    }
}
