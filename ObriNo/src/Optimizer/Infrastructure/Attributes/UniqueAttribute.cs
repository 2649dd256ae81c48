using System;

namespace Optimizer.Infrastructure.Attributes
{
    /// <summary>
    /// Marks a table column that is part of the table's unique constraint.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UniqueAttribute : Attribute
    {
    }
}
