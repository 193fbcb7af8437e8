/*
 * Turns iiko order payments and items into the payment and line lists that AzsApiClient.AddOrder
 * sends. GetApiPayments maps each positive payment and tags the one linked to a loyalty checkin as
 * a bonus payment. GetApiProducts flattens root modifiers, products with their assigned modifiers,
 * and compound items into ApiOrderItem lines. Each line carries Cost minus ResultSum as its
 * discount and ResultSum as its amount. Compound items that have two halves divide quantity,
 * discount and amount by two.
 */
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Plugins.AzsLoyalty.Cache;
using LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto;
using Resto.Front.Api.V6;
using Resto.Front.Api.V6.Data.Orders;
using Resto.Front.Api.V6.Data.Payments;

namespace LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Helpers
{
    class Converter
    {
        /// <summary>
        /// A null checkin turns off bonus handling, so every payment is mapped by its kind alone.
        /// Payments with a zero or negative sum are skipped.
        /// </summary>
        public static List<ApiPayment> GetApiPayments(IReadOnlyList<IPaymentItem> orderPayments,
            OrderCheckin checkin = null)
        {
            var useBonusCards = checkin != null;
            var apiPayments = new List<ApiPayment>();
            var paymentList = new List<IPaymentType>();
            if (useBonusCards)
                paymentList = PluginContext.Operations.GetActivePaymentTypes(AzsLoyaltyPlugin.PaymentProcessor).ToList();

            foreach (IPaymentItem payment in orderPayments.Where(p => p.Sum > decimal.Zero))
            {
                //Если используется лояльность и оплата бонусом подключенного кошелька
                if (useBonusCards && payment.Id == checkin.PaymentId)
                {
                    var bonusPayment = new ApiPayment
                    {
                        Id = payment.Id,
                        PaymentType = PaymentType.Bonus,
                        Amount = payment.Sum,
                        WalletId = checkin.WalletId.Value.ToString()
                    };
                    apiPayments.Add(bonusPayment);
                    continue;
                }

                var APIpayment = new ApiPayment
                {
                    Id = payment.Id,
                    PaymentType = GetApiPaymentType(payment),
                    Amount = payment.Sum
                };
                apiPayments.Add(APIpayment);
            }

            return apiPayments;
        }

        /// <summary>
        /// Cash, NonCash and unlisted kinds yield null, which leaves PaymentType empty on the API
        /// payment. Other is sent as Cash, and both card kinds are sent as BankCard.
        /// </summary>
        private static PaymentType? GetApiPaymentType(IPaymentItem payment)
        {
            switch (payment.Type.Kind)
            {
                case PaymentTypeKind.Cash:
                    return null;
                case PaymentTypeKind.Card:
                    return PaymentType.BankCard;
                case PaymentTypeKind.Other:
                    return PaymentType.Cash;
                case PaymentTypeKind.FiscalAlternateCard:
                    return PaymentType.BankCard;
                case PaymentTypeKind.NonCash:
                    return null;
                case PaymentTypeKind.External:
                    return PaymentType.External;
                case PaymentTypeKind.ExternalIntegration:
                    return PaymentType.External;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Lines come out grouped by item type, not by order position: root modifiers first, then
        /// each product followed by its assigned modifiers, then compound items. Root items of any
        /// other type are left out. For example, [product A, modifier M, compound C] gives M, then
        /// A and A's modifiers, then C's lines.
        /// </summary>
        public static List<ApiOrderItem> GetApiProducts(IReadOnlyList<IOrderRootItem> orderItems)
        {
            var apiProducts = new List<ApiOrderItem>();

            var modifiers = orderItems.Where(i => i is IOrderModifierItem).Select(i => i as IOrderModifierItem)
                .ToList();
            foreach (IOrderModifierItem item in modifiers)
            {
                apiProducts.Add(IikoModifierToApiProduct(item));
            }

            var products = orderItems.Where(i => i is IOrderProductItem).Select(i => i as IOrderProductItem).ToList();
            foreach (IOrderProductItem item in products)
            {
                apiProducts.AddRange(IikoProductToApiProducts(item));
            }

            var compounds = orderItems.Where(i => i is IOrderCompoundItem).Select(i => i as IOrderCompoundItem)
                .ToList();
            foreach (IOrderCompoundItem item in compounds)
            {
                apiProducts.AddRange(IikoCompoundProductToApiProducts(item));
            }

            return apiProducts;
        }

        /// <summary>
        /// Price is the product's own Price, while Amount is the item's result sum, so Cost 200 and
        /// ResultSum 180 send Discount 20 and Amount 180.
        /// </summary>
        private static List<ApiOrderItem> IikoProductToApiProducts(IOrderProductItem item)
        {
            var apiProducts = new List<ApiOrderItem>();

            var product = new ApiOrderItem
            {
                Id = item.Product.Id,
                Name = item.Product.Name,
                Code = item.Product.Number,
                Price = item.Product.Price,
                Quantity = item.Amount,
                Discount = item.Cost - item.ResultSum,
                Amount = item.ResultSum
            };
            apiProducts.Add(product);

            foreach (IOrderModifierItem modifier in item.AssignedModifiers)
            {
                apiProducts.Add(IikoModifierToApiProduct(modifier));
            }

            return apiProducts;
        }

        private static ApiOrderItem IikoModifierToApiProduct(IOrderModifierItem item)
        {
            ApiOrderItem product = new ApiOrderItem
            {
                Id = item.Product.Id,
                Name = item.Product.Name,
                Code = item.Product.Number,
                Price = item.Product.Price,
                Quantity = item.Amount,
                Discount = item.Cost - item.ResultSum,
                Amount = item.ResultSum
            };

            return product;
        }

        /// <summary>
        /// A half-and-half compound is split evenly: Amount 2 gives quantity 1 per half, and each
        /// half gets half of its component's result sum and discount.
        /// </summary>
        private static List<ApiOrderItem> IikoCompoundProductToApiProducts(IOrderCompoundItem item)
        {
            var apiProducts = new List<ApiOrderItem>();

            // A component's own Id is used, not its product's Id as for plain products. With a
            // secondary half, Cost 300 and ResultSum 260 give Discount 20 and Amount 130; without
            // one, the full values are sent.
            ApiOrderItem primPos = new ApiOrderItem
            {
                Id = item.PrimaryComponent.Id,
                Name = item.PrimaryComponent.Product.Name,
                Code = item.PrimaryComponent.Product.Number,
                Price = item.PrimaryComponent.Price,
                Quantity = item.SecondaryComponent != null ? item.Amount / 2 : item.Amount,
                Discount = item.SecondaryComponent != null
                    ? (item.PrimaryComponent.Cost - item.PrimaryComponent.ResultSum) / 2
                    : item.PrimaryComponent.Cost - item.PrimaryComponent.ResultSum,
                Amount = item.SecondaryComponent != null ? item.PrimaryComponent.ResultSum / 2 : item.PrimaryComponent.ResultSum
            };
            apiProducts.Add(primPos);
            // Only the primary half's modifiers with a positive result sum are sent.
            var modifiers = item.PrimaryComponent.Modifiers.Where(i => i.ResultSum > decimal.Zero);
            foreach (IOrderModifierItem modifier in modifiers)
            {
                apiProducts.Add(IikoModifierToApiProduct(modifier));
            }

            if (item.SecondaryComponent != null)
            {
                ApiOrderItem secPos = new ApiOrderItem
                {
                    Id = item.SecondaryComponent.Id,
                    Name = item.SecondaryComponent.Product.Name,
                    Code = item.SecondaryComponent.Product.Number,
                    Price = item.SecondaryComponent.Price,
                    Quantity = item.Amount / 2,
                    Discount = (item.SecondaryComponent.Cost - item.SecondaryComponent.ResultSum) / 2,
                    Amount = item.SecondaryComponent.ResultSum / 2
                };
                apiProducts.Add(secPos);
                foreach (IOrderModifierItem modifier in item.SecondaryComponent.Modifiers)
                {
                    apiProducts.Add(IikoModifierToApiProduct(modifier));
                }
            }

            // Common modifiers come last, after both halves and their modifiers, and are not
            // split.
            foreach (IOrderModifierItem modifier in item.CommonModifiers)
            {
                apiProducts.Add(IikoModifierToApiProduct(modifier));
            }

            return apiProducts;
        }
    }
}
