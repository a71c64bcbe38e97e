using System.Linq;
using Frontend.Base.Interface;

namespace Frontend.Base.Utility
{
    /// <summary>Names in binding paths, and the data source a binding path stands for.</summary>
    public static class DataSourceHelper
    {
        /// <summary>"(Var1)" gives "Var1": one pair of parentheses around the whole name is dropped.</summary>
        public static string RemoveExternParentheses(string name)
        {
            if (name != null && name.Length >= 2 && name[0] == '(' && name[name.Length - 1] == ')')
                return name.Substring(1, name.Length - 2);
            return name;
        }

        /// <summary>"Rate%25" gives "Rate%": a percent sign kept escaped in a path is turned back.</summary>
        public static string Convert100SignValue(string name)
        {
            return name?.Replace("%25", "%");
        }

        /// <summary>The name a data source is listed and bound under.</summary>
        public static string FilterName(IDataSource source)
        {
            return source.FilterName;
        }

        /// <summary>The data source of the binding's value type that the path names.</summary>
        public static IDataSource FindDataSource(this string bindingPath, IBinding binding)
        {
            return FindDataSource(bindingPath, binding?.ValueType);
        }

        /// <summary>
        /// The host's data source of that value type whose path ("node name" + " " + name, as the
        /// data source editor writes it) is bindingPath; null when none is.
        /// </summary>
        public static IDataSource FindDataSource(this string bindingPath, string valueType)
        {
            return ServerManager.Instance.GetDataSources()
                .SelectMany(host => host.DataSources.Select(source => new { host, source }))
                .Where(p => p.source.Type == valueType && (p.host + "").Split('_')[0] + " " + FilterName(p.source) == bindingPath)
                .Select(p => p.source)
                .FirstOrDefault();
        }
    }
}
