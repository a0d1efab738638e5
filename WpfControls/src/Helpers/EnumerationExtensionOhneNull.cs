/*
 * Provides a XAML markup extension that turns an enum type into a list of value/label pairs, for
 * example as a source for a selection list. The constructor takes the type, and the EnumType
 * setter checks it. ProvideValue reads all of the enum's values, pairs each with a display text
 * from GetDescription, and keeps only members whose value is greater than zero. EnumerationMember
 * carries one such pair.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace WpfControls.Helpers
{
    public class EnumerationExtensionOhneNull : MarkupExtension
    {
        private Type _enumType;

        public EnumerationExtensionOhneNull(Type enumType)
        {
            if (enumType == null)
                throw new ArgumentNullException("enumType");

            EnumType = enumType;
        }

        public Type EnumType
        {
            get { return _enumType; }
            private set
            {
                // Setting the same type again returns here, so the check below runs only when the
                // type changes.
                if (_enumType == value)
                    return;

                // A nullable enum such as Color? passes the check through its underlying enum, but
                // the field stores the type as it was given.
                var enumType = Nullable.GetUnderlyingType(value) ?? value;

                if (enumType.IsEnum == false)
                    throw new ArgumentException("Type must be an Enum.");

                _enumType = value;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var enumValues = Enum.GetValues(EnumType);
            List<EnumerationMember> lst = enumValues.Cast<object>()
                                                    .Select(enumValue => new EnumerationMember
                                                                             {
                                                                                 Value = enumValue,
                                                                                 Description = GetDescription(enumValue)
                                                                             })
                                                    .ToList()
                                                    .FindAll(x => (int)x.Value > 0);
            return lst;
        }

        string GetDescription(object enumValue)
        {
            // The field is found by the member's name, so the lookup follows the enum declaration.
            DescriptionAttribute descriptionAttribute = EnumType.GetField(enumValue.ToString())
                                                                .GetCustomAttributes(typeof(DescriptionAttribute), false)
                                                                .FirstOrDefault() as DescriptionAttribute;
            // Without a DescriptionAttribute, the member name itself becomes the label.
            return descriptionAttribute != null
                       ? descriptionAttribute.Description
                       : enumValue.ToString();
        }
    }

    public class EnumerationMember
    {
        public object Value { get; set; }

        public string Description { get; set; }
    }
}
