using System;

namespace Optimizer.Infrastructure.Attributes
{
    /// <summary>
    /// Marks a property of an arguments class; IsUnamed takes the first command-line argument that is not a switch.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CommandLineArgumentAttribute : Attribute
    {
        public bool IsUnamed { get; set; }
    }
}
