// Stand-in for the cash-desk host program (not the real one): the typed commands for the reservation plugin (019):
// the cashier books, activates and cancels reserves, the host tells the plugin of order changes and user sessions;
// for its loyalty part: the bill, orders from other origins, storno, deletion and a card slid on the order screen.
using System;
using System.Globalization;
using System.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Host;

namespace FrontHost
{
    public partial class Commands
    {
        [Command("reserve", "<table numbers, e.g. 1,2> <yyyy-MM-ddTHH:mm> <guests> <client name>: the cashier books a reserve")]
        private void Reserve(string args)
        {
            var parts = args.Split(new[] { ' ' }, 4);
            if (parts.Length < 4)
                throw new ArgumentException("usage: reserve <tables> <yyyy-MM-ddTHH:mm> <guests> <client name>");
            var tables = parts[0].Split(',').Select(n => _host.AllTables.FirstOrDefault(t => t.Number.ToString() == n) ?? throw new InvalidOperationException("no table " + n)).ToList();
            var credentials = _host.Operations.GetDefaultCredentials();
            var client = _host.Clients.FirstOrDefault(c => c.Name == parts[3]) ?? _host.Operations.CreateClient(Guid.NewGuid(), parts[3], null, null, null, credentials);
            var reserve = _host.Operations.CreateReserve(DateTime.ParseExact(parts[1], "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture), "", client, tables, credentials);
            var session = _host.Operations.CreateEditSession();
            session.ChangeReserveGuestsCount(int.Parse(parts[2]), reserve);
            _host.Operations.SubmitChanges(session, credentials);
            _host.Print($"[HOST] reserve {reserve.Id} booked");
        }

        [Command("reserveactivate", "<reserve id or its start>: the guests came; the cashier opens the reserve's order")]
        private void ReserveActivate(string id)
        {
            var session = _host.Operations.CreateEditSession();
            var stub = session.ActivateReserve(FindReserve(id));
            session.AddOrderGuest("Guest 1", stub);
            var order = _host.Operations.SubmitChanges(session, _host.Operations.GetDefaultCredentials()).Get(stub);
            _current = _host.OrderById(order.Id);
            _host.Print($"[HOST] reserve activated, order #{order.Number} is current");
        }

        [Command("reservecancel", "<reserve id or its start> <refused|notcame>: the cashier cancels a reserve")]
        private void ReserveCancel(string args)
        {
            var parts = args.Split(' ');
            var reason = parts.Length > 1 && parts[1] == "notcame" ? ReserveCancelReason.ClientNotAppeared : ReserveCancelReason.ClientRefused;
            _host.Operations.CancelReserve(FindReserve(parts[0]), reason, _host.Operations.GetDefaultCredentials());
            _host.Print($"[HOST] reserve cancelled: {reason}");
        }

        [Command("changed", "the host tells the plugin that the current order changed")]
        private void Changed(string _)
        {
            _host.OrderChanged(Current);
        }

        [Command("usersession", "<user name> <open|close>: a user opens or closes a personal session")]
        private void UserSession(string args)
        {
            var parts = args.Split(' ');
            var user = _host.Users.FirstOrDefault(u => u.Name == parts[0]) ?? throw new InvalidOperationException("no user " + parts[0]);
            user.IsSessionOpen = parts.Length > 1 && parts[1] == "open";
            _host.Notifications.UserSessionChangedSubject.OnNext(new IUser[] { user });
        }

        [Command("printbill", "prints the bill of the current order (the plugins are told first; their cheque additions print)")]
        private void PrintBill(string _)
        {
            _host.PrintBill(Current);
            Show("");
        }

        [Command("neworder", "<origin>: an order made elsewhere (e.g. Web, Waiter) appears on the cash desk and becomes current")]
        private void NewOrder(string origin)
        {
            _current = _host.OrderFromOrigin(origin);
            _host.Print($"[HOST] order #{_current.Number} {_current.Id} from {origin} created");
        }

        [Command("storno", "storns the current (closed) order; the storno order becomes current")]
        private void Storno(string _)
        {
            var order = Current;
            _current = _host.StornOrder(order);
            _host.Print($"[HOST] order #{order.Number} storned by order #{_current.Number}");
        }

        [Command("deleteorder", "deletes the current order (the plugins are told first)")]
        private void DeleteOrder(string _)
        {
            _host.DeleteOrder(Current);
            _host.Print($"[HOST] order #{Current.Number} deleted");
        }

        [Command("card", "<track>: a card is slid on the current order's screen")]
        private void Card(string track)
        {
            var handled = _host.SlideCard(Current, track);
            _host.Print($"[HOST] card {track}: " + (handled.Contains(true) ? "handled by a plugin" : "not handled"));
        }

        private Reserve FindReserve(string id) =>
            _host.Reserves.FirstOrDefault(r => r.Id.ToString().StartsWith(id, StringComparison.OrdinalIgnoreCase) || r.EstimatedStartTime.ToString("yyyy-MM-ddTHH:mm") == id)
            ?? throw new InvalidOperationException("no reserve " + id);
    }
}
