/*
 * Stores and loads settings objects as BSON bytes in per-user registry values under a key built
 * from the assembly's company and product names, with one value per settings type. Reads fall back
 * to a new instance filled from the properties' DefaultValue attributes whenever the key or value
 * is missing or unreadable, and saves report success as a bool. Expression-based helpers resolve a
 * property from a lambda to read its default value or display name.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Utilities;
using SettingsService.Extensions;
using Microsoft.Win32;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SettingsService
{
   // Binary json saved to the CurrentUser registry under Software\{vendor}\{application}\{settings type name}
   [Export(typeof(ISettingsService))]
   public class SettingsService : ISettingsService
   {
      /// <summary>
      /// The constructor replaces these placeholders with the assembly company and product names,
      /// giving a path relative to HKEY_CURRENT_USER.
      /// </summary>
      private readonly string keyPath = @"Software\{vendor}\{application}\";
      private readonly ILogger logger;

      [ImportingConstructor]
      public SettingsService(ILoggingService loggingService)
      {
         keyPath = keyPath.Replace("{vendor}", AssemblyHelpers.GetAssemblyCompanyName());
         keyPath = keyPath.Replace("{application}", AssemblyHelpers.GetAssemblyProductName());
         logger = loggingService.CreateLogger<SettingsService>();
      }

      public T GetDefaultSettingsForType<T>() where T : class, new()
      {
         // create given type and return populated with it'defaults
         T instance = new T();
         // Properties without a DefaultValue attribute, or whose default is null, keep whatever
         // the parameterless constructor set.
         foreach (var property in instance.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
         {
            // The attribute check runs first, so GetPropertyDefaultValue never indexes an empty
            // attribute array.
            if (!HasDefaultValueAttribute(instance, property))
            {
               continue;
            }
            var defaultValue = GetPropertyDefaultValue(instance, property);
            if (defaultValue == null)
            {
               continue;
            }
            // Booleans are converted because SetValue needs a value of the property's type; for
            // example, [DefaultValue("true")] yields the string "true", which Convert.ToBoolean
            // turns into true. Other types get the attribute value as stored, so it must already
            // match the property type or SetValue throws.
            if (property.PropertyType == typeof(bool))
            {
               // Get a boolean equivalent of the default value.
               var defaultBool = Convert.ToBoolean(defaultValue);
               property.SetValue(instance, defaultBool);
            }
            else
            {
               property.SetValue(instance, defaultValue);
            }
         }
         return instance;
      }

      /// <summary>
      /// Returns the settings for the specified type, or a default instance if not found in settings store.
      /// </summary>
      public T GetSettingsForType<T>() where T : class, new()
      {
         // The value name is the type's simple name without its namespace, the same name
         // SaveSettingsForType writes.
         var settingsName = typeof(T).Name;
         using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
         {
            // A null key means the path does not exist yet, for example before the first save.
            if (key == null)
            {
               logger.Warn("failed to get settings for {0}, can't open key. Returning DefaultType...", settingsName);
               return GetDefaultSettingsForType<T>();
            }
            try
            {
               // When the value is missing, GetValue returns null, the MemoryStream constructor
               // throws, and the catch below returns defaults; a value that is not a byte array
               // fails the cast in the same way.
               return FromBinaryJson<T>((byte[])key.GetValue(settingsName, null));
            }
            catch (Exception e)
            {
               logger.Warn("Failed to read settings for {0}, Error: {1}. Returning DefaultType...", settingsName, e.Message);
               return GetDefaultSettingsForType<T>();
            }
         }
      }

      /// <summary>
      /// Saves the settings for a specified type into the settings storage mechanism.
      /// </summary>
      public bool SaveSettingsForType<T>(T settings) where T : class, new()
      {
         var settingsName = typeof(T).Name;

         try
         {
            // CreateSubKey opens the key or creates the whole path if it is absent, so a first
            // save needs no prior setup.
            using (var key = Registry.CurrentUser.CreateSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
               if (key == null)
               {
                  logger.Error("Failed to write settings to storage.");
                  return false;
               }
               key.SetValue(settingsName, ToBinaryJson(settings), RegistryValueKind.Binary);
               return true;
            }
         }
         catch (Exception exception)
         {
            // Registry and serialization failures are logged and reported as false instead of
            // propagating.
            logger.Error("Error during save.", exception);
         }
         return false;
      }

      private bool HasDefaultValueAttribute(object owner, PropertyInfo property)
      {
         try
         {
            var attributeQuery = property.GetCustomAttributes(typeof(DefaultValueAttribute), false);
            if (!attributeQuery.Any())
            {
               return false;
            }
            return attributeQuery[0] is DefaultValueAttribute;
         }
         catch (IndexOutOfRangeException e)
         {
            logger.Error("Failed to get property default value.", e);
            return false;
         }
      }

      private object GetPropertyDefaultValue(object owner, PropertyInfo property)
      {
         try
         {
            var attributeQuery = property.GetCustomAttributes(typeof(DefaultValueAttribute), false);
            var attribute = attributeQuery[0] as DefaultValueAttribute;       // <- throws index out of range if no default attribute is provided in the property
            return attribute?.Value;
         }
         catch (IndexOutOfRangeException e)
         {
            logger.Error("Failed to get property default value.", e);
            return null;
         }
      }

      /// <summary>
      /// Deserializes a BSON document into T with default JsonSerializer settings, as the
      /// counterpart of ToBinaryJson.
      /// </summary>
      private static T FromBinaryJson<T>(byte[] data)
      {
         using (Stream stream = new MemoryStream(data))
         {
            using (BsonReader reader = new BsonReader(stream))
            {
               var serializer = new JsonSerializer();
               return serializer.Deserialize<T>(reader);
            }
         }
      }

      private static byte[] ToBinaryJson<T>(T sourceObject) where T : class
      {
         using (MemoryStream ms = new MemoryStream())
         {
            using (BsonWriter writer = new BsonWriter(ms))
            {
               var serializer = new JsonSerializer();
               serializer.Serialize(writer, sourceObject);
            }
            // ToArray runs after the writer is disposed so all BSON output is flushed;
            // MemoryStream.ToArray still returns the data after the stream is closed.
            return ms.ToArray();
         }
      }

      /// <summary>
      /// Returns null both when the property has no DefaultValue attribute and when its default is
      /// null, so callers cannot tell these cases apart.
      /// </summary>
      public object GetPropertyDefaultValue<T>(Expression<Func<T, object>> propertyExpression)
      {
         var memberInfo = GetPropertyInformation(propertyExpression.Body);
         if (memberInfo == null)
         {
            throw new ArgumentException("No property reference expression was found.",
                "propertyExpression");
         }
         var attrib = memberInfo.GetAttribute<DefaultValueAttribute>(false);
         if (attrib != null)
         {
            return attrib.Value;
         }
         return null;
      }

      public string GetPropertyDisplayName<T>(Expression<Func<T, object>> propertyExpression)
      {
         var memberInfo = GetPropertyInformation(propertyExpression.Body);
         if (memberInfo == null)
         {
            throw new ArgumentException("No property reference expression was found.",
                "propertyExpression");
         }
         var attrib = memberInfo.GetAttribute<DisplayNameAttribute>(false);
         // Falls back to the property name when no DisplayName attribute is declared.
         return attrib != null ? attrib.DisplayName : memberInfo.Name;
      }

      public static MemberInfo GetPropertyInformation(Expression propertyExpression)
      {
         Debug.Assert(propertyExpression != null, "propertyExpression != null");
         MemberExpression memberExpr = propertyExpression as MemberExpression;
         if (memberExpr == null)
         {
            UnaryExpression unaryExpr = propertyExpression as UnaryExpression;
            // Lambdas that return object wrap value-type properties in a Convert node; for
            // example, x => x.Count with an int Count becomes Convert(x.Count), so the member is
            // taken from the operand.
            if (unaryExpr != null && unaryExpr.NodeType == ExpressionType.Convert)
            {
               memberExpr = unaryExpr.Operand as MemberExpression;
            }
         }

         // Fields and other member kinds yield null, which both callers turn into an
         // ArgumentException.
         if (memberExpr != null && memberExpr.Member.MemberType == MemberTypes.Property)
         {
            return memberExpr.Member;
         }

         return null;
      }
   }
}
