/*
 * Extension methods that read and write a public property of any object by its exact,
 * case-sensitive name through reflection.
 */
using System.Reflection;

namespace Apps.BaseData
{
    public static class BaseDataHelper
    {
        public static object GetPropertyValueByName(this object obj, string Name)
        {
            PropertyInfo[] properties = obj.GetType().GetProperties();
            foreach (var item in properties)
            {
                if (item.Name == Name)
                {
                    return item.GetValue(obj, null);
                }
            }
            // An unknown name gives null, the same result as a property whose value is null.
            return null;
        }
        public static void SetPropertyValueByName(this object obj, string Name, object value)
        {
            PropertyInfo[] properties = obj.GetType().GetProperties();
            foreach (var item in properties)
            {
                if (item.Name == Name)
                {
                    item.SetValue(obj, value);
                    // Only the first property of that name is set; an unknown name is ignored.
                    return;
                }
            }
        }
    }
}
