using System;

namespace MainModule.Models
{
    /// <summary>
    /// A system restore point as the Restore Center lists it.
    /// </summary>
    public class RestorePoint
    {
        public string Description { get; set; }

        public DateTime TimeStamp { get; set; }

        public int SequenceNumber { get; set; }
    }
}
