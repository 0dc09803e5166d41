/*
 * Models one subscription with its provider data, dates, typed state, plan and storage figures.
 */
using System;

namespace BackItUp.Network.Data
{
    public class SubscriptionEntity
    {
        /// <summary>
        /// Values are distinct powers of two, but without a Flags attribute combinations have no
        /// names.
        /// </summary>
        public enum SubscriptionState
        {
            Inactive = 1,
            Active = 2,
            Canceled = 4,
            Expired = 8
        }

        public class StorageSpace
        {
            public long Capacity { get; set; }
            public long Used { get; set; }
            /// <summary>
            /// Free is stored as given, not computed from Capacity and Used.
            /// </summary>
            public long Free { get; set; }
        }

        public int Id { get; set; }
        public String Provider { get; set; }
        public String Type { get; set; }
        public String SubProvId { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public SubscriptionState State { get; set; }
        public PlanEntity Plan { get; set; }
        public StorageSpace Space { get; set; }
    }
}
