/*
 * One row of a browser's SQLite table. Each public field of the derived row type is read from the
 * column of the same name, except the columns the query did not fetch (the names passed in). A
 * column the reader lacks, or a NULL, leaves the field at its default.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace BrowserService.DatabaseTables
{
    internal abstract class SqlTableRow
    {
        protected SqlTableRow(IDataRecord row, IEnumerable<string> otherColumns)
        {
            if (row == null)
                throw new ArgumentNullException("row", "Database reader cannot be null.");

            var skippedColumns = new HashSet<string>(otherColumns ?? Enumerable.Empty<string>());

            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (skippedColumns.Contains(field.Name))
                    continue;

                int order;
                try
                {
                    order = row.GetOrdinal(field.Name);
                }
                catch (IndexOutOfRangeException)
                {
                    continue;
                }

                if (order < 0 || row.IsDBNull(order))
                    continue;

                field.SetValue(this, Convert.ChangeType(row.GetValue(order), field.FieldType, CultureInfo.InvariantCulture));
            }
        }
    }
}
