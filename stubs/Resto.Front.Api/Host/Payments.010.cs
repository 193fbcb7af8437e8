// Stand-in for the cash-desk host (not the real program): paying an order with a plugin's payment type, for every
// API version (each version's RegisterPaymentSystem keeps its processor in PaymentProcessors), and the cashier's
// actions that wait for a device: Interactive runs one on a worker thread, so while it waits a `scan <text>` line
// reaches the scanner and other lines answer its popups.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        /// <summary>Types a scanned text on the scanner (FrontHost sets it); null: `scan` lines answer popups like any other.</summary>
        public static Action<string> Scanner { get; set; }

        public IPaymentProcessor PaymentProcessorOf(string key) =>
            PaymentProcessors.FirstOrDefault(p => string.Equals(p.PaymentSystemKey, key, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"no payment system '{key}' is registered");

        /// <summary>The cashier adds a payment of the payment system's type: the system collects its data, the payment
        /// (the order's rest, or the sum) is added and the system is told so. Fails when the system refuses.</summary>
        public PaymentItem AddPluginPayment(Order order, string key, decimal? sum)
        {
            var processor = PaymentProcessorOf(key);
            var type = PaymentTypes.FirstOrDefault(t => t.IsEnabled && t.PaymentSystemKey == processor.PaymentSystemKey)
                ?? throw new InvalidOperationException($"the host has no enabled payment type of the payment system '{processor.PaymentSystemKey}'");
            var cashier = Users.First();
            processor.CollectData(order.Id, type.Id, cashier, Operations.TryGetReceiptChequePrinter(false), Operations.ViewManager, null);
            var rest = order.ResultSum - order.PaymentList.Sum(p => p.Sum);
            return (PaymentItem)Operations.AddPaymentItem(sum ?? rest, null, type, order, cashier);
        }

        /// <summary>The cashier pays the order: each plugin payment is paid by its system (a refusal stops here, the
        /// order stays open), then the order closes.</summary>
        public void PayOrder(Order order)
        {
            foreach (var payment in order.PaymentList.Where(p => p.Status != PaymentStatus.Processed).ToList())
            {
                var processor = PaymentProcessors.FirstOrDefault(p => p.PaymentSystemKey == payment.PaymentType?.PaymentSystemKey);
                processor?.Pay(payment.Sum, order, payment, Guid.NewGuid(), null, Users.First(), Operations, Operations.TryGetReceiptChequePrinter(false), Operations.ViewManager, null);
                payment.Status = PaymentStatus.Processed;
                Print($"[HOST] payment {payment.PaymentType?.Name} {payment.Sum} paid");
            }
            CloseOrder(order);
        }

        /// <summary>The cashier returns the closed order's plugin payments, each through its system.</summary>
        public void ReturnPluginPayments(Order order)
        {
            foreach (var payment in order.PaymentList)
            {
                var processor = PaymentProcessors.FirstOrDefault(p => p.PaymentSystemKey == payment.PaymentType?.PaymentSystemKey);
                if (processor == null)
                    continue;
                processor.ReturnPayment(payment.Sum, order.Id, payment.PaymentType.Id, Guid.NewGuid(), null, Users.First(), Operations.TryGetReceiptChequePrinter(false), Operations.ViewManager, null);
                payment.Status = PaymentStatus.Storned;
                Print($"[HOST] payment {payment.PaymentType.Name} {payment.Sum} returned");
            }
        }

        /// <summary>Closes the cash session: the plugins are told first (they may print or write their reports).</summary>
        public void CloseCafeSession()
        {
            if (CafeSession.IsClosed)
                throw new InvalidOperationException("The cash session is already closed");
            Notifications.CafeSessionClosingSubject.OnNext((Operations.TryGetReceiptChequePrinter(false), Operations.ViewManager));
            CafeSession.IsClosed = true;
            Print("[HOST] cash session closed");
        }

        private Thread _interactiveWorker;

        /// <summary>Runs the cashier's action on a worker thread. Whenever the worker waits (a popup, a scan), the next
        /// input line is read: `scan <text>` goes to Scanner, anything else answers the worker's popup (a line read
        /// while no popup is open waits for the next popup, and no further line is read before it is used; once the
        /// action ended, it is the next command).
        /// The action's exception is thrown here.</summary>
        public void Interactive(Action action)
        {
            if (_interactiveWorker != null)
            {
                action();
                return;
            }
            var source = Input;
            var reader = new AnswerReader();
            var early = new Queue<string>();
            Exception error = null;
            _interactiveWorker = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
            });
            Input = reader;
            _interactiveWorker.Start();
            try
            {
                var waits = 0;
                var end = false;
                while (!_interactiveWorker.Join(50))
                {
                    if (reader.Asking && early.Count > 0)
                    {
                        reader.Answers.Add(early.Dequeue());
                        continue;
                    }
                    if (end)
                    {
                        // No more input: the next popup is cancelled.
                        if (reader.Asking && !reader.Answers.IsAddingCompleted)
                            reader.Answers.CompleteAdding();
                        continue;
                    }
                    waits = reader.Asking || (_interactiveWorker.ThreadState & ThreadState.WaitSleepJoin) != 0 ? waits + 1 : 0;
                    // A line held for the next popup is used before the next one is read, so a later scan waits for it.
                    if (waits < 3 || early.Count > 0)
                        continue;
                    waits = 0;
                    var line = source.ReadLine();
                    if (line == null)
                    {
                        end = true;
                        continue;
                    }
                    if (Scanner != null && line.StartsWith("scan ") && _interactiveWorker.IsAlive)
                    {
                        Print("> " + line);
                        Scanner(line.Substring(5).Trim());
                    }
                    else if (reader.Asking)
                        reader.Answers.Add(line);
                    else
                        early.Enqueue(line);
                }
            }
            finally
            {
                Input = early.Count == 0 ? source : new PendingReader(early, source);
                _interactiveWorker = null;
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        private sealed class AnswerReader : TextReader
        {
            public BlockingCollection<string> Answers { get; } = new BlockingCollection<string>();
            private volatile bool _reading;

            /// <summary>A popup waits for its answer; one handed on that the action has not taken yet does not count.</summary>
            public bool Asking => _reading && Answers.Count == 0;

            public override string ReadLine()
            {
                _reading = true;
                try { return Answers.TryTake(out var line, Timeout.Infinite) ? line : null; }
                finally { _reading = false; }
            }
        }

        private sealed class PendingReader : TextReader
        {
            private readonly Queue<string> _pending;
            private readonly TextReader _source;
            public PendingReader(Queue<string> pending, TextReader source) { _pending = pending; _source = source; }
            public override string ReadLine() => _pending.Count > 0 ? _pending.Dequeue() : _source.ReadLine();
        }
    }
}
