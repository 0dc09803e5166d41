/*
 * Describes a plan as plain settable properties: identity and provider strings, nested capacity
 * and price objects, and a list of integers under Upgrades.
 */
using System;
using System.Collections.Generic;

namespace BackItUp.Network.Data
{
    public class PlanEntity
    {
        /// <summary>
        /// PlayType is not used by the Type property, which stays a free string.
        /// </summary>
        public enum PlayType
        {
            Storage = 1
        }

        public class PlanDetail
        {
            /// <summary>
            /// Capacity is unsigned here, while StorageSpace uses signed long.
            /// </summary>
            public ulong Capacity { get; set; }
            public bool IsAllFeatures { get; set; }
        }

        public class PlanPrice
        {
            public string Currency { get; set; }
            public Single Monthly { get; set; }
            public Single Yearly { get; set; }
        }

        public int Id { get; set; }
        public String Provider { get; set; }
        public String Type { get; set; }
        public String ProvPlanId { get; set; }
        public String Name { get; set; }
        public PlanDetail Detail { get; set; }
        public PlanPrice Price { get; set; }
        public IList<int> Upgrades { get; set; }
    }
}
