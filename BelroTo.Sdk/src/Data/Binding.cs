/*
 * Holds one link from a source property to a target property, made of two property descriptors and
 * an optional formatter. It copies the value across each time Update is called, and
 * BindingCollection creates these links and calls Update.
 */
using System;
using System.ComponentModel;

namespace BelroTo.Sdk.Data
{
    public class Binding
    {
        private PropertyDescriptor _sourceProperty;
        private PropertyDescriptor _targetProperty;
        private Func<object, object> _formatter;

        public Binding(PropertyDescriptor sourceProperty, PropertyDescriptor targetProperty)
        {
            _sourceProperty = sourceProperty;
            _targetProperty = targetProperty;
        }

        public Binding(PropertyDescriptor sourceProperty, PropertyDescriptor targetProperty, Func<object, object> formatter)
            : this (sourceProperty, targetProperty)
        {
            _formatter = formatter;
        }

        public PropertyDescriptor SourceProperty
        {
            get { return _sourceProperty; }
        }

        public PropertyDescriptor TargetProperty
        {
            get { return _targetProperty; }
        }

        public Func<object, object> Formatter
        {
            get { return _formatter; }
        }

        public void Update(object source, object target)
        {
            object value = _sourceProperty.GetValue(source);
            if (_formatter != null)
                value = _formatter(value);
            // A value assignable to the target type, or a null value, is assigned directly.
            // Any other value goes to the converter.
            if (value != null && !_targetProperty.PropertyType.IsInstanceOfType(value))
            {
                // The converter is the one for the source property's type, even after a formatter
                // has changed the value. For example, an int source of 5 bound to a string target
                // fails IsInstanceOfType, and ConvertTo returns "5". A pair with no conversion
                // throws here, so the target is not set.
                value = TypeDescriptor.GetConverter(_sourceProperty.PropertyType).ConvertTo(value, _targetProperty.PropertyType);
            }
            _targetProperty.SetValue(target, value);
        }
    }
}
