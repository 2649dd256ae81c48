/*
 * Holds a subscription's active flag and the start and end times of its activation.
 */
using System;

namespace SeltaTra.Business.Models
{
    public class Subscription
    {
        public bool IsActive { get; set; }
        public DateTime ActivationDateTime { get; set; }
        public DateTime ActivationEndTime { get; set; }
    }
}
