/*
 * Markup extension that returns the DisplayName text attached to a named property of a given type,
 * so markup can show the same label the model declares. The property name is the constructor
 * argument, and Type is set as a named property.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Markup;

namespace ObriNo.Business.Extensions
{
    /// <summary>
    /// Предоставляет возможность получать значение атрибута <see cref="DisplayNameAttribute.DisplayName"/>
    /// </summary>
    public class DisplayNameExtension : MarkupExtension
    {
        #region Свойства

        /// <summary>
        /// Тип
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Имя свойства
        /// </summary>
        public string PropertyName { get; set; }

        #endregion

        #region Инициализация

        /// <summary>
        /// Предоставляет возможность получать значение атрибута <see cref="DisplayNameAttribute.DisplayName"/>
        /// </summary>
        /// <param name="propertyName">Имя свойства</param>
        public DisplayNameExtension(string propertyName)
        {
            this.PropertyName = propertyName;
        }

        #endregion

        #region Реализация MarkupExtension

        /// <summary>
        /// Type must be set and PropertyName must name a public property of it, because the
        /// PropertyInfo from GetProperty is used without a null check.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var attributes = Type.GetProperty(PropertyName).GetCustomAttributes(typeof(DisplayNameAttribute), false);
            // Only the first DisplayNameAttribute found is used. A property without one yields an
            // empty string rather than null.
            var displayNameAttribute = attributes.Length > 0 ? attributes[0] as DisplayNameAttribute : null;
            if (displayNameAttribute == null)
            {
                return string.Empty;
            }
            return displayNameAttribute.DisplayName;
        }

        #endregion
    }
}
