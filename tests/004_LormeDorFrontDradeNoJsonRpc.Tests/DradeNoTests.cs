using System;
using System.IO;
using System.Linq;
using System.Threading;
using LormeDor.Front.DradeNo;
using LormeDor.Front.DradeNo.JsonRpc;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;
using Servers.DradeNo;
using Xunit;
using static Tests.Shared.SharedFile;

namespace DradeNo.Tests
{
    /// <summary>
    /// Reserves, orders and clients pile up across tests in the collection, so assertions look
    /// things up by id rather than by count.
    /// </summary>
    [Collection("dradeno")]
    public class DradeNoTests
    {
        private readonly DradeNoFixture _f;
        private FrontHostState Host => _f.Host;

        public DradeNoTests(DradeNoFixture fixture) { _f = fixture; }

        /// <summary>
        /// Books through the service two days ahead and returns the host's reserve named in the
        /// reply.
        /// </summary>
        private Reserve Book(int table, int? deposit = null, string phone = "+79001234567", string name = "Anna")
        {
            var reply = _f.Call("UpdateReserve", DradeNoFixture.NewReserve(DateTime.Now.AddDays(2), new[] { _f.TableNo(table).Id }, phone, name, deposit));
            return Host.Reserves.First(r => r.Id == Guid.Parse((string)reply["result"]["reserveGUID"]));
        }

        /// <summary>
        /// Sending the reserve's guid makes the call an update. The date moves to three days ahead
        /// and the tables stay the same.
        /// </summary>
        private JObject Change(Reserve reserve, string status, Action<JObject> edit = null)
        {
            var parameters = DradeNoFixture.NewReserve(DateTime.Now.AddDays(3), reserve.TableIds.ToArray(), "+79001234567", "Anna");
            parameters["guid"] = reserve.Id.ToString();
            parameters["status"] = status;
            edit?.Invoke(parameters);
            return _f.Call("UpdateReserve", parameters);
        }

        /// <summary>
        /// A missing file reads as "".
        /// </summary>
        private string DataFile(string name) => ReadShared(Path.Combine(Host.DataDirectory, name)) ?? "";

        [Fact]
        public void ConnectsAndReconnectsAfterTheServiceRestarts()
        {
            Assert.Equal(1, _f.Server.Connections);

            // The fixture's server is replaced, so later tests and Dispose use the new one.
            _f.Server.Dispose();
            DradeNoFixture.WaitFor(() => Host.Printed.Contains("[LOG WARN] WebSocket closed: "), 5, "the plugin did not see the close");
            _f.Server = new DradeNoServer();
            _f.Server.Start(_f.Port);

            // Reconnecting is allowed up to 25 s, longer than the first connect.
            DradeNoFixture.WaitFor(() => _f.Server.Connections == 1, 25, "the plugin did not reconnect");
        }

        [Fact]
        public void AnswersHallsTablesAndTheTime()
        {
            var halls = (JArray)_f.Call("GetHalls")["result"];
            var tables = (JArray)_f.Call("GetTables")["result"];
            var time = (string)_f.Call("GetCurrentTime")["result"]["dateTime"];

            Assert.Equal(new[] { "Main hall", "Terrace" }, halls.Select(h => (string)h["name"]));
            Assert.Equal(Host.AllTables.Count(), tables.Count);
            Assert.Equal(Host.Halls[1].Id.ToString(), (string)tables.First(t => (string)t["name"] == "3")["hallGuid"]);
            // The time is local with an hours-only offset, in the form "...THH:mm:ss+03".
            Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d[+-]\d\d$", time);
        }

        [Fact]
        public void TableStatusIsBusyBeforeReservedBeforeFree()
        {
            var order = Host.OpenOrder();
            // Table 4 has both an order and a reserve, and busy wins over reserved.
            order.TableIds.Add(_f.TableNo(4).Id);
            var reserve = new Reserve { Id = Guid.NewGuid(), EstimatedStartTime = DateTime.Now.AddHours(5), ClientId = Host.Clients[0].Id, TableIds = { _f.TableNo(4).Id, _f.TableNo(5).Id } };
            Host.Reserves.Add(reserve);

            var statuses = ((JArray)_f.Call("GetTableStatus")["result"]).ToDictionary(s => (string)s["guid"]);
            var active = (JArray)_f.Call("GetActiveTables")["result"];

            Assert.Equal("busy", (string)statuses[_f.TableNo(4).Id.ToString()]["status"]);
            Assert.Equal("reserved", (string)statuses[_f.TableNo(5).Id.ToString()]["status"]);
            // Other tests also put reserves on table 5, so the expected GUID is the first such
            // reserve in the host, not necessarily the one added here.
            Assert.Equal(Host.Reserves.First(r => r.TableIds.Contains(_f.TableNo(5).Id)).Id.ToString(), (string)statuses[_f.TableNo(5).Id.ToString()]["reserveGUID"]);
            Assert.Equal("free", (string)statuses[_f.TableNo(6).Id.ToString()]["status"]);
            Assert.Contains(active, t => (string)t["guid"] == _f.TableNo(4).Id.ToString() && (string)t["orderNumber"] == order.Number.ToString());
        }

        [Fact]
        public void GivesAReserveAndPushesTheReservesAfterADate()
        {
            // Each reserve gets its own order, as a banquet does.
            Reserve Add(int days) {
                var order = Host.OpenOrder();
                var r = new Reserve { Id = Guid.NewGuid(), IsBanquet = true, EstimatedStartTime = DateTime.Today.AddDays(days), ClientId = Host.Clients[0].Id,
                    TableIds = { _f.TableNo(5).Id }, Duration = TimeSpan.FromMinutes(90), ShouldRemind = true, OrderId = order.Id };
                Host.Reserves.Add(r);
                return r;
            }
            var early = Add(40);
            var late = Add(60);

            var reserve = _f.Call("GetReserve", new { guid = late.Id })["result"];
            // The reply is "ok" at once, and only reserves after the date are pushed later.
            var answer = (string)_f.Call("GetAllReservesAfter", new { DateFrom = DateTime.Today.AddDays(50) })["result"];

            Assert.Equal("other", (string)reserve["status"]);
            // Duration is sent in minutes, and isRemind as the string "1".
            Assert.Equal(90, (double)reserve["duration"]);
            Assert.Equal("1", (string)reserve["isRemind"]);
            Assert.Equal("+79001234567", (string)reserve["guest"]["phones"][0]);
            Assert.Equal("ok", answer);
            DradeNoFixture.WaitFor(() => _f.Server.Reserves.ContainsKey(late.Id.ToString()), 5, "the later reserve was not pushed");
            Assert.False(_f.Server.Reserves.ContainsKey(early.Id.ToString()));
        }

        /// <summary>
        /// A known phone reuses the client as is. An unknown phone creates a client named surname
        /// then name.
        /// </summary>
        [Theory]
        [InlineData("+79001234567", "Anna", "Anna")]
        [InlineData("+79990000001", "Oleg", "Ivanov Oleg")]
        public void UpdateReserveBooksABanquetForTheFoundOrNewClientWithItsPrepayment(string phone, string name, string clientName)
        {
            var reply = _f.Call("UpdateReserve", DradeNoFixture.NewReserve(DateTime.Now.AddDays(2), new[] { _f.TableNo(2).Id }, phone, name, 500));

            var reserve = Host.Reserves.First(r => r.Id == Guid.Parse((string)reply["result"]["reserveGUID"]));
            var order = Host.OrderById(reserve.OrderId);
            // The status is 1 when the deposit is paid at once and 3 when it is queued during a
            // closed session.
            Assert.Equal(1, (int)reply["result"]["comingPrePayStatus"]);
            Assert.True(reserve.IsBanquet);
            Assert.Equal(clientName, reserve.Client.Name);
            // The phone lookup must not create a second client with the same name.
            Assert.Single(Host.Clients, c => c.Name == clientName);
            // These are NewReserve's defaults: 4 guests, 120 minutes, "birthday", reminder on.
            Assert.Equal((4, 120d, "birthday", true), (reserve.GuestsCount, reserve.Duration.TotalMinutes, reserve.Comment, reserve.ShouldRemind));
            Assert.Equal(new[] { 2 }, reserve.Tables.Select(t => t.Number));
            Assert.Equal(OrderServiceTypes.ServeAtTables, order.OrderType.OrderServiceType);
            Assert.Equal(clientName, order.GuestList.Single().Name);
            var payment = order.PaymentList.Single();
            Assert.Equal(("DradeNo", 500m, PaymentStatus.Processed), (payment.PaymentType.Name, payment.Sum, payment.Status));
        }

        [Fact]
        public void UpdateReserveChangesAndCancelsABanquet()
        {
            var reserve = Book(1, 300);

            Change(reserve, "other", p => { p["duration"] = 150; p["guestCount"] = 6; p["comment"] = "moved"; p["tablesGUIDs"] = new JArray(_f.TableNo(1).Id.ToString(), _f.TableNo(2).Id.ToString()); });
            Assert.Equal((150d, 6, "moved"), (reserve.Duration.TotalMinutes, reserve.GuestsCount, reserve.Comment));
            Assert.Equal(new[] { 1, 2 }, Host.OrderById(reserve.OrderId).Tables.Select(t => t.Number));

            // Cancelling closes the reserve as refused by the client and removes its prepayment.
            Change(reserve, "cancel");
            Assert.Equal((ReserveStatus.Closed, (ReserveCancelReason?)ReserveCancelReason.ClientRefused), (reserve.Status, reserve.CancelReason));
            Assert.Empty(Host.OrderById(reserve.OrderId).PaymentList);
        }

        [Fact]
        public void ADepositSentLaterIsPaidThoughTheOrderHasAPaymentOfAnotherType()
        {
            var reserve = Book(3);
            var order = Host.OrderById(reserve.OrderId);
            Host.AddPayment(order, Host.PaymentTypes.First(t => t.Name == "Cash"), 100, null);

            // An existing Cash payment on the order must not block the service's deposit from
            // being added.
            var reply = Change(reserve, "other", p => p["DepositSum"] = 600);

            Assert.Equal(1, (int)reply["result"]["comingPrePayStatus"]);
            Assert.Contains(order.PaymentList, p => p.PaymentType.Name == "DradeNo" && p.Sum == 600m);
        }

        [Fact]
        public void PrepaymentIsQueuedWhileTheCashSessionIsClosedAndMadeWhenItOpens()
        {
            Host.CloseCafeSession();
            // The plugin notices the closed session on its own, not at once, so up to 12 s is
            // allowed.
            DradeNoFixture.WaitFor(() => DradeNoPlugin.CafeSessionsStatus == CafeSessionStatusType.Closed, 12, "the plugin did not see the closed session");

            var reply = _f.Call("UpdateReserve", DradeNoFixture.NewReserve(DateTime.Now.AddDays(2), new[] { _f.TableNo(3).Id }, "+79001234567", "Anna", 700));
            var reserve = Host.Reserves.First(r => r.Id == Guid.Parse((string)reply["result"]["reserveGUID"]));
            var payment = Host.OrderById(reserve.OrderId).PaymentList.Single();
            Assert.Equal(3, (int)reply["result"]["comingPrePayStatus"]);
            Assert.Equal(PaymentStatus.New, payment.Status);
            // Queued calls stay in this data file until the session opens.
            Assert.Contains(reserve.Id.ToString(), DataFile("updateReserveQueueData.json"));

            Host.OpenCafeSession();

            // After the session opens, the queued payment is processed and the reserve leaves the
            // file.
            DradeNoFixture.WaitFor(() => payment.Status == PaymentStatus.Processed, 15, "the queued prepayment was not made");
            DradeNoFixture.WaitFor(() => !DataFile("updateReserveQueueData.json").Contains(reserve.Id.ToString()), 5, "the queue kept the reserve");
        }

        /// <summary>The cashier books a banquet and changes its comment; returns what the service received.</summary>
        private JObject BookAtTheCashDeskAndChange(string comment)
        {
            var credentials = Host.Operations.GetDefaultCredentials();
            // A reserve created at the cash desk gets an order with the client as its guest.
            var reserve = (Reserve)Host.Operations.CreateBanquet(DateTime.Now.AddDays(5), "", Host.Clients[0], new[] { _f.TableNo(1) }, credentials);
            Assert.NotNull(reserve.OrderId);
            Assert.Equal("Anna", Host.OrderById(reserve.OrderId).GuestList.Single().Name);

            var session = Host.Operations.CreateEditSession();
            session.ChangeReserveComment(comment, reserve);
            Host.Operations.SubmitChanges(session, credentials);

            // The creation may be pushed first, so the wait is for the new comment rather than for
            // any push.
            DradeNoFixture.WaitFor(() => _f.Server.Reserves.TryGetValue(reserve.Id.ToString(), out var sent) && (string)sent["comment"] == comment, 5, "the change was not pushed");
            return _f.Server.Reserves[reserve.Id.ToString()];
        }

        [Fact]
        public void PushesTheCashiersReserveChangesAndGivesANewReserveAnOrder()
        {
            var pushed = BookAtTheCashDeskAndChange("window seat");

            Assert.Equal(("other", "Anna"), ((string)pushed["status"], (string)pushed["guest"]["name"]));
            Assert.Equal(_f.TableNo(1).Id.ToString(), (string)pushed["tablesGUIDs"][0]);
        }

        [Fact]
        public void TheOrderGivenToTheCashiersReserveIsServedAtTheTables()
        {
            var reserve = (Reserve)Host.Operations.CreateBanquet(DateTime.Now.AddDays(6), "", Host.Clients[0], new[] { _f.TableNo(3) }, Host.Operations.GetDefaultCredentials());

            Assert.Equal(OrderServiceTypes.ServeAtTables, Host.OrderById(reserve.OrderId).OrderType?.OrderServiceType);
        }

        [Fact]
        public void PushesTableStatusOnOrderChanges()
        {
            Thread.Sleep(3100); // order changes within 3 s after a new reserve are not pushed
            var order = Host.OpenOrder();
            order.TableIds.Add(_f.TableNo(3).Id);
            var table = _f.TableNo(3).Id.ToString();

            // The Created event pushes busy together with the order number.
            Host.OrderChanged(order, Resto.Front.Api.Data.Common.EntityEventType.Created);
            DradeNoFixture.WaitFor(() => _f.Server.TableStatuses.TryGetValue(table, out var s) && (string)s["status"] == "busy" && (string)s["orderNumber"] == order.Number.ToString(), 5, "busy was not pushed");

            // A zero payment lets the order close, which pushes free.
            Host.AddPayment(order, Host.PaymentTypes[0], 0, null);
            Host.CloseOrder(order);
            DradeNoFixture.WaitFor(() => (string)_f.Server.TableStatuses[table]["status"] == "free", 5, "free was not pushed");
        }

        [Fact]
        public void SendsTheOrderOfAPaidBanquetWhenItCloses()
        {
            var reserve = Book(2, 400);
            var order = Host.OrderById(reserve.OrderId);
            Host.AddProduct(order, Host.Products[0], 2);

            Host.CloseOrder(order);

            // SetOrder is sent asynchronously after closing, and the item count arrives as a
            // string.
            DradeNoFixture.WaitFor(() => _f.Server.Orders.ContainsKey(order.Id.ToString()), 5, "SetOrder was not sent");
            var sent = _f.Server.Orders[order.Id.ToString()];
            Assert.Equal(reserve.Id.ToString(), (string)sent["reserveGUID"]);
            Assert.Equal(("Soup", "2"), ((string)sent["items"][0]["name"], (string)sent["items"][0]["count"]));
            Assert.Equal("Anna", (string)sent["guest"]["name"]);
        }

        [Fact]
        public void ACallOnAnOrderInUseIsKeptAndReplayedAfterTheNextCall()
        {
            var reserve = Book(2);
            // Marking the order as current makes the plugin hold the call instead of editing an
            // order in use.
            Host.CurrentOrderId = reserve.OrderId;

            var parameters = DradeNoFixture.NewReserve(DateTime.Now.AddDays(2), reserve.TableIds.ToArray(), "+79001234567", "Anna");
            parameters["guid"] = reserve.Id.ToString();
            parameters["status"] = "come";
            var pending = _f.Server.Call("UpdateReserve", parameters);
            // No reply comes while the order is in use. The call sits in the cache file with its
            // params as escaped JSON text, hence \"come\".
            Assert.False(pending.Wait(3000));
            Assert.Contains("\\\"come\\\"", DataFile("failedUpdateReserveCache.json"));
            Assert.Equal(ReserveStatus.New, reserve.Status);

            Host.CurrentOrderId = null;
            // Any next call replays the held one, and the original request then gets its reply.
            _f.Call("GetCurrentTime");

            Assert.True(pending.Wait(10000));
            Assert.Equal(reserve.Id.ToString(), (string)pending.Result["result"]["reserveGUID"]);
            // "come" starts the reserve.
            Assert.Equal(ReserveStatus.Started, reserve.Status);
            DradeNoFixture.WaitFor(() => !DataFile("failedUpdateReserveCache.json").Contains("come"), 5, "the replayed call stayed in the file");
        }

        [Fact]
        public void MenuButtonsSendTheTablesAndStartTheSocket()
        {
            Host.PluginsMenuButtons.First(b => b.Caption == "DradeNo: SetTables").Callback(Host.Operations.ViewManager);
            Host.PluginsMenuButtons.First(b => b.Caption == "DradeNo: Start WS").Callback(Host.Operations.ViewManager);

            DradeNoFixture.WaitFor(() => _f.Server.Tables.Count == Host.AllTables.Count(), 5, "the tables were not sent");
            Assert.Equal(Host.Halls[0].Id.ToString(), (string)_f.Server.Tables[_f.TableNo(1).Id.ToString()]["hallGuid"]);
            // Start WS does not add a second connection to the running one.
            Assert.Equal(1, _f.Server.Connections);
        }

        [Theory]
        [InlineData("", "DradeNo")]
        [InlineData("ws://127.0.0.1:1/", "")]
        public void AnEmptyAddressOrPaymentTypeNameStopsThePlugin(string address, string paymentTypeName)
        {
            // Counts are taken first so that only lines and buttons added by this plugin instance
            // are checked.
            var printed = Host.Printed.Count;
            var buttons = Host.PluginsMenuButtons.Count;
            DradeNoFixture.SetSetting("Adress", address);
            DradeNoFixture.SetSetting("PaymentTypeName", paymentTypeName);
            // The settings are process-wide, so the finally restores them for the fixture's plugin
            // and later tests.
            try
            {
                using (new DradeNoPlugin())
                {
                    // Either empty value alone stops the plugin, and then it adds no menu buttons.
                    Assert.Contains(Host.Printed.Skip(printed), l => l.Contains("плагин будет остановлен"));
                    Assert.DoesNotContain(Host.Printed.Skip(printed), l => l.Contains("Плагин запущен"));
                    Assert.Equal(buttons, Host.PluginsMenuButtons.Count);
                }
            }
            finally
            {
                DradeNoFixture.SetSetting("Adress", $"ws://127.0.0.1:{_f.Port}/");
                DradeNoFixture.SetSetting("PaymentTypeName", "DradeNo");
            }
        }

        [Theory]
        [InlineData("duration", -27000, "Длительность")]
        [InlineData("tablesGUIDs", -27000, "Не удалось найти стол")]
        public void UpdateReserveErrorsComeBackAsJsonRpcErrorsAndCashierChangesStillGoOut(string field, int code, string text)
        {
            var parameters = DradeNoFixture.NewReserve(DateTime.Now.AddDays(2), new[] { _f.TableNo(1).Id }, "+79001234567", "Anna");
            // A 15-minute duration and an unknown table GUID are both rejected with -27000.
            if (field == "duration") parameters["duration"] = 15;
            if (field == "tablesGUIDs") parameters["tablesGUIDs"] = new JArray(Guid.NewGuid().ToString());

            var reply = _f.Call("UpdateReserve", parameters);

            Assert.Equal(code, (int)reply["error"]["code"]);
            Assert.Contains(text, (string)reply["error"]["message"]);
            // After an error reply, the socket must still carry the cashier's changes out.
            BookAtTheCashDeskAndChange("after a failed " + field);
        }
    }
}
