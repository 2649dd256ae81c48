/*
 * Looks up one attribute of a given type declared directly on a member, returning null when it is
 * absent or throwing when the caller marks it as required.
 */
namespace SettingsService.Extensions
{
   using System.Diagnostics.CodeAnalysis;
   using System.Globalization;
   using System.Linq;
   using System.Reflection;

   public static class MemberInfoExtensions
   {
      public static T GetAttribute<T>(this MemberInfo member, bool isRequired) where T : System.Attribute
      {
         // Inherited attributes are ignored, and SingleOrDefault throws if the member carries more
         // than one match.
         var attribute = member.GetCustomAttributes(typeof(T), false).SingleOrDefault();

         if (attribute == null && isRequired)
         {
            throw new System.ArgumentException(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "The {0} attribute must be defined on member {1}",
                    typeof(T).Name,
                    member.Name));
         }

         return (T)attribute;
      }
   }
}
