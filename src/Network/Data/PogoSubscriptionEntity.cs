/*
 * Holds a token, an API host, a web client URL and a list of subscription items, each item
 * combining dates, a plan, four URL strings and a storage-space object taken from
 * SubscriptionEntity.
 */
using System;
using System.Collections.Generic;

namespace BackItUp.Network.Data
{
    public class PogoSubscriptionEntity
    {
        public enum PogoSubscriptionState
        {
             /// <summary>
             /// Active is 1 here but 2 in SubscriptionEntity.SubscriptionState, so values of the
             /// two enums are not interchangeable.
             /// </summary>
             Active = 1
        }

        public class SubscriptionUrls
        {
            public string PaymentDetails { get; set; }
            public string Cancellation { get; set; }
            public string Confirmation { get; set; }
            public string Invoice { get; set; }
        }     

        public class SubscriptionItem
        {
            public int Id { get; set; }
            public String Provider { get; set; }
            public String Type { get; set; }
            public String SubProvId { get; set; }
            public DateTime CreationDate { get; set; }
            public DateTime ExpirationDate { get; set; }
            /// <summary>
            /// State is a string, not either enum.
            /// </summary>
            public String State { get; set; }
            public PlanEntity Plan { get; set; }
            public SubscriptionUrls Urls { get; set; }
            public SubscriptionEntity.StorageSpace Space { get; set; }
        }

        public String Token { get; set; }
        public String APIHost { get; set; }
        public String WebClientUrl { get; set; }
        public IList<SubscriptionItem> Subscriptions { get; set; }
    }
}
