/*
 * Implements the Front API external payment processor contract with fixed behaviour and no state:
 * CollectData always throws PaymentActionCancelledException, OnPreliminaryPaymentEditing always
 * throws OperationCanceledException, and Pay, EmergencyCancelPayment, ReturnPayment and
 * OnPaymentAdded return without doing anything. Because it derives from MarshalByRefObject, calls
 * can reach it across an application domain boundary, and its lease is disabled at the end of the
 * class.
 */
using System;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Security;
using Resto.Front.Api.V5.Data.Organization;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Data.Payments;
using Resto.Front.Api.V5.Exceptions;
using Resto.Front.Api.V5.UI;

namespace LormeDor.Front.Plugins.Brilenor
{
	public sealed class AppPaymentProcessor : MarshalByRefObject, IExternalPaymentProcessor
	{
		public string PaymentSystemKey { get; } = "Zenrario Приложение";
		public string PaymentSystemName { get; } = "Brilenor App Loyalty API";

		public AppPaymentProcessor() {}
		public void Dispose() {}

		public void CollectData(
			Guid orderId,
			Guid paymentTypeId,
			IUser cashier,
			IReceiptPrinter printer,
			IViewManager viewManager,
			IPaymentDataContext context,
			IProgressBar progressBar)
		{
			// Thrown on every call before any argument is read, so no payment data is ever placed
			// in the context.
			throw new PaymentActionCancelledException();
		}

		/// <summary>
		/// Returns normally for any sum, including zero or negative, and ignores every argument;
		/// the same holds for the two empty methods below.
		/// </summary>
		public void Pay(
			decimal sum,
			Guid? orderId,
			Guid paymentTypeId,
			Guid transactionId,
			IPointOfSale pos,
			IUser cashier,
			IReceiptPrinter printer,
			IViewManager viewManager,
			IPaymentDataContext context,
			IProgressBar progressBar)
		{
		}

		public void EmergencyCancelPayment(
			decimal sum,
			Guid? orderId,
			Guid paymentTypeId,
			Guid transactionId,
			IPointOfSale pos,
			IUser cashier,
			IReceiptPrinter printer,
			IViewManager viewManager,
			IPaymentDataContext context,
			IProgressBar progressBar)
		{
		}

		public void ReturnPayment(
			decimal sum,
			Guid? orderId,
			Guid paymentTypeId,
			Guid transactionId,
			IPointOfSale pos,
			IUser cashier,
			IReceiptPrinter printer,
			IViewManager viewManager,
			IPaymentDataContext context,
			IProgressBar progressBar)
		{
		}

		public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier,
			IOperationService operations, IReceiptPrinter printer, IViewManager viewManager,
			IPaymentDataContext context, IProgressBar progressBar)
		{
		}

		public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
			IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
			IPaymentDataContext context, IProgressBar progressBar)
		{
			// Uses System.OperationCanceledException rather than the
			// PaymentActionCancelledException thrown in CollectData, and no bool is ever returned.
			throw new OperationCanceledException();
		}

		/// <summary>
		/// В этой реализации время жизни процессора не ограничено.
		/// </summary>
		public override Object InitializeLifetimeService()
		{
			return null;
		}
	}
}
