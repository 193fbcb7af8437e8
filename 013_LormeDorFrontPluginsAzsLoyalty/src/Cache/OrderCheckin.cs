/*
 * Loyalty data bound to one order in the cache: client code, wallet and payment ids, bonus.
 */
using System;

namespace LormeDor.Front.Plugins.AzsLoyalty.Cache
{
    public class OrderCheckin
    {
        public string ClientCode { get; set; }

        public Guid? WalletId { get; set; } = null;
        public Guid? PaymentId { get; set; } = null;

        public int Bonus { get; set; } = 0;
    }
}
