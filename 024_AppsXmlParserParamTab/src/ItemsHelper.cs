using Dorderix.Xml;
using System;
using System.Data;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Data;
using System.Threading;

namespace Apps.XmlParser.ParamTab
{
    class ItemsHelper
    {
        /// <summary>
        /// Exact, case-sensitive match on a public property name. Returns null both when no
        /// property matches and when its value is null.
        /// </summary>
        public static object GetPropertyValueByName(object obj, string Name)
        {
            var ps = obj.GetType().GetProperties();
            foreach (var p in ps)
            {
                if (p.Name == Name)
                {
                    return p.GetValue(obj, null);
                }

            }
            return null;
        }

        /// <summary>
        /// Does nothing when no property matches. SetValue throws if the value's type does not fit
        /// the property.
        /// </summary>
        public static void SetPropertyValueByName(object obj, string Name, object value)
        {
            var ps = obj.GetType().GetProperties();
            foreach (var p in ps)
            {
                if (p.Name == Name)
                {

                    p.SetValue(obj, value);
                    break;
                }

            }
        }

        /// <summary>
        /// Reads a value through a WPF binding path on source. A background thread waits for the binding
        /// to transfer MyObj, then calls action with the value on the element's dispatcher.
        /// </summary>
        public static void GetBindingProperty(object source, string BindingPath, Action<object> action)
        {
            BindingObj txt = new BindingObj();
            txt.SetBinding(BindingObj.MyObjProperty, new Binding(BindingPath) { Mode = BindingMode.TwoWay });
            txt.DataContext = source;
            txt.OnObjChanged += txt_OnObjChanged;
            BindingExpression be = txt.GetBindingExpression(BindingObj.MyObjProperty);
            be.UpdateTarget();
            //Wait for the value to assign to the Binder
            AutoResetEvent _WaitReseter = new AutoResetEvent(false);
            txt.Tag = _WaitReseter;
            //The binding has transferred the value by now, even when MyObj did not change
            txt.OnObjChanged -= txt_OnObjChanged;
            _WaitReseter.Set();
            
            Thread thread = new Thread(delegate ()
            {
                _WaitReseter.WaitOne();
                _WaitReseter.Dispose();
                txt.Dispatcher.Invoke(new Action(() =>
                {
                    if (action != null)
                        action(txt.MyObj);
                }));
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The handler unsubscribes itself, so only the first change releases the waiting thread.
        /// </summary>
        static void txt_OnObjChanged(object sender, EventArgs e)
        {
            (sender as BindingObj).OnObjChanged -= txt_OnObjChanged;
            ((sender as BindingObj).Tag as AutoResetEvent).Set();
        }

        /// <summary>
        /// Writes obj to the source property at BindingPath through a OneWayToSource binding on
        /// Tag.
        /// </summary>
        public static void SetBindingProperty(object source, string BindingPath, object obj)
        {
            FrameworkElement txt = new FrameworkElement();
            txt.SetBinding(FrameworkElement.TagProperty, new Binding(BindingPath) { Mode = BindingMode.OneWayToSource });
            txt.DataContext = source;
            txt.Tag = obj;


        }

    }


    /// <summary>
    /// Bare element whose MyObj dependency property serves as a binding target. Every value change
    /// raises OnObjChanged.
    /// </summary>
    class BindingObj : FrameworkElement
    {
        public delegate void ObjChanged(object sender, EventArgs e);

        //A event that will be fired when 'MyObj' changed
        public event ObjChanged OnObjChanged;

        //Dependency [MyObj] is a bridge between the binding source and the caller
        public static readonly DependencyProperty MyObjProperty =
           DependencyProperty.Register("MyObj", typeof(object),
           typeof(BindingObj), new PropertyMetadata(null, new PropertyChangedCallback(MyObjChanged)));

        //Gets or sets The Dependency Object
        public object MyObj
        {
            get { return GetValue(MyObjProperty); }
            set
            {
                SetValue(MyObjProperty, value);
            }
        }
        //'DependencyPropertyChangedEventHandler' be fired when a Target Dependency is changed.
        private static void MyObjChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as BindingObj).OnObjChanged != null)
                (d as BindingObj).OnObjChanged(d, null);
        }

    }
}
