/*
 * One name/value row of a storage table, keyed by Name. It can be built empty or from a data
 * record, optionally skipping listed columns, and the base class fills in the values.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Collections.Generic;

namespace ObriNo.Business.Models.Tables
{
    public class Metadata : SqlStorageTableBase
    {
        [Key]
        public string Name { get; set; }
        public string Value { get; set; }

        public Metadata() { }

        public Metadata(IDataRecord row) : base(row)
        {
        }

        public Metadata(IDataRecord row, IEnumerable<string> ignoredColumns) : base(row, ignoredColumns)
        {
        }
    }
}
