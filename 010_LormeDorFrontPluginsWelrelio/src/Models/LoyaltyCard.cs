using System;
using LormeDor.Front.Plugins.Welrelio.WebApiClient.Dto;

namespace LormeDor.Front.Plugins.Welrelio.Models
{
    public enum CardStatus
    {
        New,
        Active,
        Archived,
        Blocked
    }

    /// <summary>
    /// The way the cashier identifies the guest's card; the values are the chooser's item indexes.
    /// </summary>
    public enum PaymentAction
    {
        ByPhoneNumber = 0,
        ByScanner = 1,
        FromCache = 2
    }

    public interface ILoyaltyCard
    {
        string AccountNumber { get; }
        CardStatus Status { get; }
        decimal Balance { get; }
    }

    /// <summary>
    /// The guest's card as the loyalty server reported it; kept in the check-in cache file as JSON.
    /// </summary>
    public class LoyaltyCard : ILoyaltyCard
    {
        public LoyaltyCard()
        {
        }

        public LoyaltyCard(User user)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));

            AccountNumber = user.AccountNumber;
            Status = user.Status;
            Balance = user.Balance;
            Name = user.Name;
            Phone = user.Phone;
        }

        public string AccountNumber { get; set; }
        public CardStatus Status { get; set; }
        public decimal Balance { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }

        public override string ToString()
        {
            return $"Карта: {AccountNumber}\nКлиент: {Name}\nТелефон: {Phone}\nСтатус: {Status.ToHumanReadableName()}\nБаланс: {Balance:F}";
        }
    }

    public interface ILoyaltyPayment
    {
        ILoyaltyCard Card { get; }
        decimal Sum { get; }
    }

    /// <summary>
    /// A payment of an order with the card's bonuses.
    /// </summary>
    public class LoyaltyPayment : ILoyaltyPayment
    {
        public LoyaltyPayment(Guid orderId, decimal sum, ILoyaltyCard card)
        {
            OrderId = orderId;
            Sum = sum;
            Card = card ?? throw new ArgumentNullException(nameof(card));
        }

        public Guid OrderId { get; }
        public decimal Sum { get; }
        public ILoyaltyCard Card { get; }
    }
}
