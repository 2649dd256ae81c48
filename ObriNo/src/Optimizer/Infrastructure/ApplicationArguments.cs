using System;
using System.Linq;
using System.Reflection;
using Optimizer.Infrastructure.Attributes;

namespace Optimizer.Infrastructure
{
    /// <summary>
    /// Fills an arguments class from the command line: "/Name" or "-Name" sets a bool property, "/Name=value" sets a
    /// bool or string property (names are case-insensitive), and the first argument that is not a switch goes to
    /// the property marked [CommandLineArgument(IsUnamed = true)]. Unknown switches are ignored.
    /// </summary>
    public static class ApplicationArguments
    {
        public static T Parse<T>(string[] args) where T : new()
        {
            var result = new T();
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToList();
            var unnamed = properties.FirstOrDefault(p => p.GetCustomAttribute<CommandLineArgumentAttribute>()?.IsUnamed == true);
            var unnamedSet = false;
            var commandLine = Environment.GetCommandLineArgs();

            // Environment.GetCommandLineArgs() starts with the program's own path.
            var first = args.Length > 0 && commandLine.Length > 0 && args[0] == commandLine[0] ? 1 : 0;

            foreach (var arg in args.Skip(first))
            {
                if (arg.StartsWith("/") || arg.StartsWith("-"))
                {
                    var separator = arg.IndexOf('=');
                    var name = separator < 0 ? arg.Substring(1) : arg.Substring(1, separator - 1);
                    var value = separator < 0 ? null : arg.Substring(separator + 1);
                    var property = properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

                    if (property == null)
                    {
                        continue;
                    }

                    if (property.PropertyType == typeof(bool))
                    {
                        var switchValue = true;
                        if (value == null || bool.TryParse(value, out switchValue))
                        {
                            property.SetValue(result, switchValue);
                        }
                    }
                    else if (value != null)
                    {
                        property.SetValue(result, Convert.ChangeType(value, property.PropertyType));
                    }
                }
                else if (unnamed != null && !unnamedSet)
                {
                    unnamed.SetValue(result, arg);
                    unnamedSet = true;
                }
            }

            return result;
        }
    }
}
