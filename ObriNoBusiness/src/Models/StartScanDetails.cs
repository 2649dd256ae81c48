/*
 * Holds a scan's name, time stamp and status as the details of a started scan.
 */
using System;
using Optimizer.Infrastructure.Contracts;

namespace ObriNo.Business.Models
{
    public class StartScanDetails : IScanDetails
    {
        public string Name { get; set; }
        public DateTime TimeStamp { get; set; }
        public ScanStatus ScanStatus { get; set; }
    }
}
