/*
 * Holds one whitelist record for a section and value pair, enabled or not; the row constructors
 * let the base class fill Id, Section, Value and Enabled from columns with exactly those names.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics;
using Optimizer.Infrastructure.Attributes;

namespace ObriNo.Business.Models.Tables
{
    [DebuggerDisplay("{Section}:{Value} [Enabled:{Enabled}]")]
    public class Whitelist : SqlStorageTableBase
    {
        [Key]
        public int Id { get; set; }
        [Unique]
        public string Section { get; set; }
        [Unique]
        public string Value { get; set; }

        public bool Enabled { get; set; }

        public Whitelist()
        {
            
        }

        public Whitelist(IDataRecord row) : base(row)
        {
            
        }

        public Whitelist(IDataRecord row, IEnumerable<string> ignoredColumns) : base(row, ignoredColumns)
        {
        }
    }
}
