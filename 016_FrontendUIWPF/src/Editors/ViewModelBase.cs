/*
 * Base for view models that keep property values in a dictionary keyed by property name instead of
 * in backing fields. Subclass properties pass a lambda such as () => FontSize to GetValue and
 * SetValue, which read the member name from the expression tree. SetValue raises PropertyChanged
 * only when the stored value actually changes.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Collections.Concurrent;

namespace FrontendUI.WPF.Editors
{
      public abstract class ViewModelBase : INotifyPropertyChanged
        {
            /// <summary>
            /// Names not yet set read as default(T). A concurrent dictionary allows reads and
            /// writes from more than one thread.
            /// </summary>
            private ConcurrentDictionary<string, object> _values;
            public ViewModelBase()
            {
                _values = new ConcurrentDictionary<string, object>();
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            private string GetPropertyName(LambdaExpression lambda)
            {
                MemberExpression memberExpression;
                // A conversion node, for example when a value-type property is wrapped to a
                // different T, is unwrapped first. The lambda must then refer to a property,
                // because the name is taken from its PropertyInfo.
                if (lambda.Body is UnaryExpression)
                {
                    var unaryExpression = lambda.Body as UnaryExpression;
                    memberExpression = unaryExpression.Operand as MemberExpression;
                }
                else
                {
                    memberExpression = lambda.Body as MemberExpression;
                }

                var expression = memberExpression.Expression;
                var propertyInfo = memberExpression.Member as PropertyInfo;
                return propertyInfo.Name;
            }
            protected void SetValue<T>(Expression<Func<T>> property, T value)
            {
                var lambda = property as LambdaExpression;

                // A null expression also ends in this exception, because the cast gives null.
                if (lambda == null)
                {
                  
                    throw new ArgumentException("无效的属性定义");
                }
                // 获取属性名称
                string propertyName = GetPropertyName(lambda);

                // 检测相应的属性值是否不一样
                T oldValue=GetValueInternal<T>(propertyName);
              
                // Uses the value's own equality, so setting an equal value raises no notification.
                // For example, setting FontSize from "12" to "12" is skipped.
                if (!Equals(oldValue, value))
                {
                    _values[propertyName] = value;
                    OnPropertyChanged(propertyName);
                }
            }
            protected T GetValue<T>(Expression<Func<T>> property)
            {
                var lambda = property as LambdaExpression;

                if (lambda == null)
                {
                    throw new ArgumentException("无效的属性定义");
                }
                // 获取属性名称
                string propertyName = GetPropertyName(lambda);
             
                return GetValueInternal<T>(propertyName);
            }
            private T GetValueInternal<T>(string propertyName)
            {
                object result;
                if (_values.TryGetValue(propertyName, out result))
                {
                    // The cast throws if a value of a different type was stored under the same
                    // name.
                    return (T)result;
                }
                return default(T);
            }
        }
}
