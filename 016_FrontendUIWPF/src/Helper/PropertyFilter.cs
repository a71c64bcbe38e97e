/*
 * Extension methods on Type return its TypeDescriptor properties, optionally limited to a list of
 * names. Each property is wrapped in a CustomPropertyDescriptor and collected into a read-only
 * collection. Results are stored in one static dictionary keyed by type and joined name list, so
 * each combination is built once and later calls return the same collection object.
 */
using ICSharpCode.WpfDesign.Designer.PropertyGrid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace FrontendUI.WPF.Helper
{
    /// <summary>
    /// 属性过滤器
    /// </summary>
    internal static class PropertyFilter
    {
        /// <summary>
        /// PropertyDescriptorCollection集合
        /// </summary>
        private static readonly Dictionary<Tuple<Type, string>, PropertyDescriptorCollection> PropertyDescriptorCollections = new Dictionary<Tuple<Type, string>, PropertyDescriptorCollection>();

        /// <summary>
        /// 属性过滤
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="filters">属性名称</param>
        /// <returns>属性</returns>
        public static PropertyDescriptorCollection FilterProperties(this Type type, string[] filters)
        {
            // The cache is keyed by type and filter list, so each list gets its own result.
            var key = Tuple.Create(type, filters == null ? null : string.Join(",", filters));
            PropertyDescriptorCollection pds;
            // Name order is part of the key, so ["A","B"] and ["B","A"] are stored separately,
            // while null shares its entry with Properties().
            if (PropertyDescriptorCollections.TryGetValue(key, out pds))
            {
                return pds;
            }
            // An empty array is keyed as the empty string but, like null, keeps every property.
            var showAll = filters == null || filters.Length == 0;
            // Names must match exactly, including case, and kept properties stay in TypeDescriptor
            // order.
            PropertyDescriptor[] properties = (from PropertyDescriptor pd in TypeDescriptor.GetProperties(type)
                                               where showAll || filters.Contains(pd.Name)
                                               select new Extension.CustomPropertyDescriptor(pd)).ToArray();
            pds = new PropertyDescriptorCollection(properties, true);
            PropertyDescriptorCollections.Add(key, pds);
            return pds;
        }

        /// <summary>
        /// 获取所有属性
        /// </summary>
        /// <param name="type">类型</param>
        /// <returns>返回属性s</returns>
        public static PropertyDescriptorCollection Properties(this Type type)
        {
            // Uses the same key as FilterProperties(type, null), so whichever runs first fills the
            // entry that both return.
            var key = Tuple.Create(type, (string)null);
            PropertyDescriptorCollection pds;
            if (PropertyDescriptorCollections.TryGetValue(key, out pds))
            {
                return pds;
            }
            PropertyDescriptor[] properties = (from PropertyDescriptor pd in TypeDescriptor.GetProperties(type)
                                               select new Extension.CustomPropertyDescriptor(pd)).ToArray();
            pds = new PropertyDescriptorCollection(properties, true);
            PropertyDescriptorCollections.Add(key, pds);
            return pds;
        }
    }
}
