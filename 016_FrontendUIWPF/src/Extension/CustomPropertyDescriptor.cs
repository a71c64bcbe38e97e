/*
 * Wraps an existing PropertyDescriptor and forwards values, reset, serialization, attributes,
 * read-only state and type information to it unchanged. Display name, category, type converter and
 * editor come from CustomPropertyDescriptorHelper instead. That helper localizes names and
 * categories and substitutes custom converters and editors for some property types and names.
 */
using FrontendUI.WPF.Convert;
using FrontendUI.WPF.Editors;
using FrontendUI.WPF.Localized;
using System;
using System.ComponentModel;
using System.Windows;

namespace FrontendUI.WPF.Extension
{
    internal class CustomPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Holds the editor found by the first successful GetEditor call; it stays null until then.
        /// </summary>
        private object _editor;
        private readonly PropertyDescriptor _baseDescriptor;

        public CustomPropertyDescriptor(PropertyDescriptor baseDescriptor)
            : base(baseDescriptor.Name, null)
        {
            _baseDescriptor = baseDescriptor;
        }

        #region Overrides

        #region Base

        #region Properties

        public override AttributeCollection Attributes
        {
            get
            {
                return _baseDescriptor.Attributes;
            }
        }

        public override Type ComponentType
        {
            get
            {
                return _baseDescriptor.ComponentType;
            }
        }

        public override string DisplayName
        {
            get
            {
                return CustomPropertyDescriptorHelper.GetDisplayName(_baseDescriptor);
            }
        }

        public override TypeConverter Converter
        {
            get
            {
                return CustomPropertyDescriptorHelper.GetTypeConverter(_baseDescriptor);
            }
        }

        public override string Category
        {
            get
            {
                return CustomPropertyDescriptorHelper.GetCategory(_baseDescriptor);
            }
        }

        public override string Description
        {
            get
            {
                return _baseDescriptor.Description;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return _baseDescriptor.IsReadOnly;
            }
        }

        public override string Name
        {
            get
            {
                return _baseDescriptor.Name;
            }
        }

        public override Type PropertyType
        {
            get
            {
                return _baseDescriptor.PropertyType;
            }
        }
        #endregion

        #region Methods

        public override object GetEditor(Type editorBaseType)
        {
            // The first non-null editor is cached and returned on every later call, whatever
            // editorBaseType is passed then. A null result is not cached, so the lookup repeats
            // until one is found.
            return _editor ?? (_editor = CustomPropertyDescriptorHelper.GetCustomEditor(_baseDescriptor, editorBaseType));
        }

        public override bool CanResetValue(object component)
        {
            return _baseDescriptor.CanResetValue(component);
        }

        public override object GetValue(object component)
        {
            return _baseDescriptor.GetValue(component);
        }

        public override void ResetValue(object component)
        {
            _baseDescriptor.ResetValue(component);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return _baseDescriptor.ShouldSerializeValue(component);
        }

        public override void SetValue(object component, object value)
        {
            _baseDescriptor.SetValue(component, value);
        }
        #endregion
        #endregion

        #endregion
    }
}
