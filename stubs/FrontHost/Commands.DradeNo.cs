// Stand-in for the cash-desk host program (not the real one): the cashier's reserve, table and cash-session actions
// the booking-sync plugin (004) reacts to. The host raises ReserveChanged/OrderChanged/CafeSessionOpening as it does.
using System;
using System.Globalization;
using System.Linq;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Host;

namespace FrontHost
{
    public partial class Commands
    {
        [Command("reserves", "lists the reserves and banquets")]
        private void Reserves(string _)
        {
            foreach (var r in _host.Reserves)
                _host.Print($"  {r.Id} {(r.IsBanquet ? "banquet" : "reserve")} {r.Status} at {r.EstimatedStartTime:yyyy-MM-dd HH:mm} for {r.Duration.TotalMinutes} min, " +
                    $"{r.GuestsCount} guests, tables {string.Join(",", r.Tables.Select(t => t.Number))}, client {r.Client?.Name}, " +
                    $"order {(r.Order == null ? "-" : "#" + r.Order.Number)}, payments {(r.Order == null ? 0 : r.Order.Payments.Sum(p => p.Sum))}, comment '{r.Comment}'");
        }

        [Command("banquet", "<table numbers, e.g. 1,2> <yyyy-MM-ddTHH:mm> <guests> <client name>: the cashier books a banquet")]
        private void Banquet(string args)
        {
            var parts = args.Split(new[] { ' ' }, 4);
            if (parts.Length < 4)
                throw new ArgumentException("usage: banquet <tables> <yyyy-MM-ddTHH:mm> <guests> <client name>");
            var tables = parts[0].Split(',').Select(n => _host.AllTables.FirstOrDefault(t => t.Number.ToString() == n) ?? throw new InvalidOperationException("no table " + n)).ToList();
            var start = DateTime.ParseExact(parts[1], "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
            var client = _host.Clients.FirstOrDefault(c => c.Name == parts[3]) ?? _host.Operations.CreateClient(Guid.NewGuid(), parts[3], null, null, null, _host.Operations.GetDefaultCredentials());
            var credentials = _host.Operations.GetDefaultCredentials();
            var reserve = _host.Operations.CreateBanquet(start, "", client, tables, credentials);
            var session = _host.Operations.CreateEditSession();
            session.ChangeReserveGuestsCount(int.Parse(parts[2]), reserve);
            _host.Operations.SubmitChanges(session, credentials);
            _host.Print($"[HOST] banquet {reserve.Id} booked");
        }

        [Command("reserveedit", "<reserve id or its start> <guests|comment|start|duration> <value>: the cashier changes a reserve")]
        private void ReserveEdit(string args)
        {
            var parts = args.Split(new[] { ' ' }, 3);
            if (parts.Length < 3)
                throw new ArgumentException("usage: reserveedit <reserve id> <guests|comment|start|duration> <value>");
            var reserve = _host.Reserves.FirstOrDefault(r => r.Id.ToString().StartsWith(parts[0], StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("no reserve " + parts[0]);
            var session = _host.Operations.CreateEditSession();
            switch (parts[1])
            {
                case "guests": session.ChangeReserveGuestsCount(int.Parse(parts[2]), reserve); break;
                case "comment": session.ChangeReserveComment(parts[2], reserve); break;
                case "start": session.ChangeReserveEstimatedStartTime(DateTime.ParseExact(parts[2], "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture), reserve); break;
                case "duration": session.ChangeReserveDuration(TimeSpan.FromMinutes(int.Parse(parts[2])), reserve); break;
                default: throw new ArgumentException("no field " + parts[1]);
            }
            _host.Operations.SubmitChanges(session, _host.Operations.GetDefaultCredentials());
            _host.Print($"[HOST] reserve {reserve.Id} changed");
        }

        [Command("table", "<table numbers, e.g. 1,2>: seats the current order at the tables")]
        private void Table(string args)
        {
            Current.TableIds = args.Split(',').Select(n => (_host.AllTables.FirstOrDefault(t => t.Number.ToString() == n.Trim()) ?? throw new InvalidOperationException("no table " + n)).Id).ToList();
            _host.OrderChanged(Current);
            _host.Print($"[HOST] order #{Current.Number} at tables {args}");
        }

        [Command("onscreen", "[order number]: the cashier opens the order on the cash desk screen (plugins cannot change it then); empty: closes it")]
        private void OnScreen(string number)
        {
            _host.CurrentOrderId = number.Length == 0 ? (Guid?)null
                : (_host.Orders.FirstOrDefault(o => o.Number.ToString() == number) ?? throw new InvalidOperationException("no order #" + number)).Id;
            _host.Print(number.Length == 0 ? "[HOST] no order on the screen" : $"[HOST] order #{number} is on the screen");
        }

        [Command("opensession", "opens the cash session")]
        private void OpenSession(string _)
        {
            _host.OpenCafeSession();
        }
    }
}
