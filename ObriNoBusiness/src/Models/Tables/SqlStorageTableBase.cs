/*
 * Fills the public instance properties of a derived row type from an IDataRecord by matching each
 * property name to a column name. It converts string, int, short, long and bool columns and leaves
 * properties of any other type untouched. Column ordinals are cached in a static dictionary keyed
 * by derived type and property name. The list of properties to skip belongs to each instance
 * and grows when a column is missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Reflection;

namespace ObriNo.Business.Models.Tables
{
    public class SqlStorageTableBase
    {
        static SqlStorageTableBase()
        {
            ColumnDictionary = new Dictionary<string, int>();
        }

        public SqlStorageTableBase(IDataRecord row)
        {
            IgnoredColumns = new List<string>();

            ReadRow(row);
        }

        public SqlStorageTableBase(IDataRecord row, IEnumerable<string> ignoredColumns)
        {
            IgnoredColumns = new List<string>();
            IgnoredColumns.AddRange(ignoredColumns);

            ReadRow(row);
        }

        public SqlStorageTableBase()
        {
        }

        /// <summary>
        /// Keyed by row type and property name, so once a name is resolved its ordinal is reused for
        /// every later row of that type; its queries must put its columns at the same position.
        /// </summary>
        private static IDictionary<string, int> ColumnDictionary { get; set; }
        /// <summary>
        /// Null after the parameterless constructor, which never reads a row.
        /// </summary>
        private List<string> IgnoredColumns { get; set; }

        private void ReadRow(IDataRecord row)
        {
            if (row == null)
                throw new ArgumentNullException("row", "Database reader cannot be null.");

            foreach (PropertyInfo prop in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                try
                {
                    if (IgnoredColumns.Contains(prop.Name))
                        continue;

                    int order;
                    var columnKey = GetType().FullName + "." + prop.Name;

                    if (ColumnDictionary.ContainsKey(columnKey))
                        order = ColumnDictionary[columnKey];
                    else
                    {
                        // A missing column makes GetOrdinal throw IndexOutOfRangeException, caught
                        // below so the property is skipped for the rest of this instance.
                        order = row.GetOrdinal(prop.Name);
                        ColumnDictionary.Add(new KeyValuePair<string, int>(columnKey, order));
                    }

                    if (prop.PropertyType == typeof (string))
                    {
                        // A database NULL becomes an empty string, not null.
                        string val = string.Empty;

                        if (!row.IsDBNull(order))
                            val = row.GetString(order);

                        prop.SetValue(this, val);
                    }
                    else if (prop.PropertyType == typeof (int))
                    {
                        prop.SetValue(this, row.GetInt32(order));
                    }
                    else if (prop.PropertyType == typeof (short))
                    {
                        prop.SetValue(this, row.GetInt16(order));
                    }
                    else if (prop.PropertyType == typeof (long))
                    {
                        prop.SetValue(this, row.GetInt64(order));
                    }
                    else if (prop.PropertyType == typeof (bool))
                    {
                        prop.SetValue(this, row.GetBoolean(order));
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    IgnoredColumns.Add(prop.Name);
                }
                catch (Exception ex)
                {
                    // Any other exception from reading or setting a value is only traced, and the
                    // property keeps its current value.
                    Trace.WriteLine(ex.Message);
                }
            }
        }
    }
}
