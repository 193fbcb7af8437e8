using System;
using JetBrains.Annotations;
using LormeDor.Front.Plugins.Welrelio.Models;

namespace LormeDor.Front.Plugins.Welrelio.Cache
{
    /// <summary>
    /// The guest's card bound to each order.
    /// </summary>
    internal interface IOrderCheckinCache : IDisposable
    {
        bool Contains(Guid orderId);
        void Add(Guid orderId, [NotNull] ILoyaltyCard card);
        void Update(Guid orderId, [NotNull] ILoyaltyCard card);
        [NotNull] ILoyaltyCard GetById(Guid orderId);
        bool TryGetById(Guid orderId, [CanBeNull] out ILoyaltyCard card);
        void AddOrUpdate(Guid orderId, ILoyaltyCard card);
    }

    /// <summary>
    /// The orders paid with bonuses in the current cash session.
    /// </summary>
    internal interface IPaymentsCache : IDisposable
    {
        bool Contains(Guid orderId);
        void Add(Guid orderId, [NotNull] ILoyaltyPayment payment);
        [NotNull] ILoyaltyPayment GetById(Guid orderId);
        bool TryGetById(Guid orderId, [CanBeNull] out ILoyaltyPayment payment);
    }
}
