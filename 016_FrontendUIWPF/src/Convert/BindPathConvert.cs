/*
 * Lets a property grid accept typed strings only when the edited object implements IBinding; with
 * no descriptor context, conversion from any type is refused.
 */
using Frontend.Base.Interface;
using System;
using System.ComponentModel;


namespace FrontendUI.WPF.Convert
{
    public class BindPathConvert : StringConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (context == null) return false;
            return context.Instance is IBinding;
        }
    }
}
