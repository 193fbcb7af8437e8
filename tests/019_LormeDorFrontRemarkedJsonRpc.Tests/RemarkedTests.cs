using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LormeDor.Front.Remarked.JsonRpc;
using LormeDor.Front.Remarked.JsonRpc.PluginSettings;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Brd;
using Xunit;

namespace Remarked.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share a single fixture and run one at a time, so changes to
    /// its shared config and booking servers cannot race.
    /// </summary>
    [Collection("remarked")]
    public class RemarkedTests
    {
        private readonly RemarkedFixture _f;

        public RemarkedTests(RemarkedFixture fixture)
        {
            _f = fixture;
        }

        /// <summary>
        /// Returns the "status" of the last reserve the plugin pushed to the booking stub, or null
        /// until one arrives, so it can serve as a polling condition.
        /// </summary>
        private string Status(Guid reserveId) =>
            _f.Booking.Reserves.TryGetValue(reserveId.ToString(), out var sent) ? (string)sent["status"] : null;

        /// <summary>
        /// The name must match the file the settings are cached in exactly, because these tests
        /// read, delete and rewrite it.
        /// </summary>
        private string CachePath => Path.Combine(_f.Host.Operations.GetConfigsDirectoryPath(), "PluginSettins.json");

        [Fact]
        public void Start_loads_settings_from_the_server_caches_them_and_sends_staff()
        {
            // At least once rather than exactly once: other tests in the collection fetch settings
            // again, in any order.
            Assert.True(_f.Config.Requests >= 1);
            Assert.Contains($"127.0.0.1:{_f.BookingPort}", File.ReadAllText(CachePath));
            Assert.Contains(_f.Host.PluginsMenuButtons, b => b.Caption == "RemarkedPlugin: Send Tables");
            // Staff are sent in the background, so this polls until the limit instead of asserting
            // once.
            RemarkedFixture.WaitFor(() => _f.Booking.Staff.Values.Any(s => (string)s["name"] == "Oleg" && (string)s["shift_status"] == "1"), 10, "no staff");
        }

        [Theory]
        [InlineData("down", true)]
        [InlineData("down-no-cache", false)]
        [InlineData("wrong-token", false)]
        public void Settings_fall_back_to_the_cached_file_only_when_the_server_cannot_be_reached(string case_, bool expectSettings)
        {
            // The cache file and token are saved so the finally block can restore the shared
            // fixture for the other tests.
            var cached = File.ReadAllText(CachePath);
            var token = _f.Config.Token;
            try
            {
                // With a wrong token the server is reachable but refuses, which must not fall back
                // to the cache; the other cases stop the server entirely.
                if (case_ == "wrong-token")
                    _f.Config.Token = "another";
                else
                    _f.Config.Dispose();
                // With no cache file there is nothing to fall back to, so the result is null even
                // though the server is down.
                if (case_ == "down-no-cache")
                    File.Delete(CachePath);
                var settings = PluginSettingsHelper.GetPluginSettingsAsync().Result;
                Assert.Equal(expectSettings, settings != null);
                // The offline message is expected only when the settings came from the cache.
                if (expectSettings)
                    Assert.Contains(_f.Host.Printed, l => l.Contains("no internet connection"));
            }
            finally
            {
                _f.Config.Token = token;
                File.WriteAllText(CachePath, cached);
                // The server is restarted on the same port the cached settings point to, and only
                // if it was disposed.
                if (case_ != "wrong-token")
                    _f.Config.Start(_f.ConfigPort);
            }
        }

        [Theory]
        [InlineData("cancel", ReserveCancelReason.ClientRefused)]
        [InlineData("not_come", ReserveCancelReason.ClientNotAppeared)]
        public void Service_books_a_reserve_then_cancels_it_with_its_reason(string status, ReserveCancelReason reason)
        {
            // A null id asks the service to create a reserve; the reply carries its new guid.
            var created = _f.Call("UpdateReserve", _f.NewReserve(null, 3));
            var id = Guid.Parse((string)created["result"]["guid"]);
            var reserve = _f.Host.Reserves.Single(r => r.Id == id);
            // The tuple lets one assert check four fields; the comment and 90-minute duration come
            // from the fixture's reserve defaults.
            Assert.Equal((ReserveStatus.New, 3, "window", 90.0), (reserve.Status, reserve.GuestsCount, reserve.Comment, reserve.Duration.TotalMinutes));
            Assert.Equal("Sokolov", reserve.Client.Surname);

            var statuses = _f.Call("GetTableStatus")["result"];
            Assert.Contains(statuses, t => (string)t["guid"] == _f.TableNo(3).Id.ToString() && (string)t["status"] == "reserved");

            // Resending the same id with a status closes the reserve held by the host, so the
            // object read earlier reflects it.
            _f.Call("UpdateReserve", _f.NewReserve(id, 3, status));
            // CancelReason is nullable; .Value throws if closing did not set a reason.
            Assert.Equal((ReserveStatus.Closed, reason), (reserve.Status, reserve.CancelReason.Value));
        }

        [Fact]
        public void Service_books_and_changes_a_reserve_sent_without_deposits_or_the_remind_flag()
        {
            var booking = _f.NewReserve(null, 3);
            // Removing both fields checks they are optional on create as well as on change.
            booking.Remove("deposits");
            booking.Remove("isRemind");
            var created = _f.Call("UpdateReserve", booking);
            Assert.True(created["error"] == null, created.ToString());
            var id = Guid.Parse((string)created["result"]["guid"]);

            var change = _f.NewReserve(id, 3);
            change["guestCount"] = 4;
            change.Remove("deposits");
            change.Remove("isRemind");
            var changed = _f.Call("UpdateReserve", change);
            Assert.True(changed["error"] == null, changed.ToString());
            Assert.Equal(4, _f.Host.Reserves.Single(r => r.Id == id).GuestsCount);
        }

        [Fact]
        public void Cashier_books_a_reserve_for_a_guest_without_a_phone_and_the_service_is_told()
        {
            var client = new Resto.Front.Api.Host.Client { Id = Guid.NewGuid(), Name = "Pavel" };
            _f.Host.Clients.Add(client);
            // The date is in the future. Each test uses its own day and table because reserves
            // stay in the shared host.
            var reserve = _f.Host.Operations.CreateReserve(new DateTime(2030, 7, 3, 19, 0, 0), "", client, new[] { _f.TableNo(3) }, _f.Host.Operations.GetDefaultCredentials());
            // A guest without a phone is pushed with status "other".
            RemarkedFixture.WaitFor(() => Status(reserve.Id) == "other", 20, "no UpdateReserve pushed");
        }

        [Fact]
        public void Cashier_books_a_reserve_and_the_service_is_told_then_guests_come()
        {
            var client = _f.Host.Clients.First();
            var credentials = _f.Host.Operations.GetDefaultCredentials();
            var reserve = _f.Host.Operations.CreateReserve(new DateTime(2030, 7, 1, 19, 0, 0), "", client, new[] { _f.TableNo(1) }, credentials);
            RemarkedFixture.WaitFor(() => Status(reserve.Id) == "other", 20, "no UpdateReserve pushed");

            // Status "come" starts the reserve and opens its order.
            var reply = _f.Call("GuestComeReserve", new JObject
            {
                ["guid"] = reserve.Id.ToString(), ["date"] = "2030-07-01T19:00:00", ["guest"] = new JObject { ["name"] = "Anna", ["phones"] = new JArray("+79001234567") },
                ["duration"] = 120, ["type"] = "reserve", ["guestCount"] = 2, ["status"] = "come", ["comment"] = "", ["tablesGUIDs"] = new JArray(), ["isBanquet"] = false
            });
            Assert.True(reply["error"] == null, reply.ToString());
            Assert.Equal(ReserveStatus.Started, reserve.Status);
            Assert.NotNull(reserve.Order);
            // The order push is asynchronous and follows the reserve push, hence the longer limit.
            RemarkedFixture.WaitFor(() => _f.Booking.Orders.ContainsKey(reserve.Order.Id.ToString()), 30, "no SetOrder pushed");
            // Once guests have come, the table reads "busy" instead of "reserved".
            Assert.Equal("busy", (string)_f.Call("GetTableStatus")["result"].First(t => (string)t["guid"] == _f.TableNo(1).Id.ToString())["status"]);
        }

        [Fact]
        public void Cashier_opens_a_reserves_order_and_adds_a_dish_and_the_service_gets_it_by_SetOrder()
        {
            var reserve = _f.Host.Operations.CreateReserve(new DateTime(2030, 7, 2, 19, 0, 0), "", _f.Host.Clients.First(), new[] { _f.TableNo(2) }, _f.Host.Operations.GetDefaultCredentials());
            // Drives the console host: activate the reserve, then add a dish; commands are read
            // until the input ends.
            _f.Host.Input = new StringReader($"reserveactivate {reserve.Id}\nadd Soup\n");
            new FrontHost.Commands(_f.Host, null).Run();
            // Earlier pushes may carry no items, so this waits for one containing the dish.
            RemarkedFixture.WaitFor(() => _f.Booking.Orders.TryGetValue(reserve.Order.Id.ToString(), out var sent) && sent["items"].Any(), 20, "no SetOrder with the dish");
        }

        [Fact]
        public void A_prepaid_reserve_is_refused_while_the_cash_session_is_closed()
        {
            var deposits = new JArray(new JObject { ["action"] = 0, ["sum"] = 500, ["paymentTypeId"] = _f.Host.PaymentTypes[0].Id.ToString() });
            // CafeSessionClosed is static: the finally block must reopen the session, or later
            // tests would see it closed.
            _f.Host.Notifications.CafeSessionClosingSubject.OnNext((null, null));
            try
            {
                Assert.True(RemarkedPlugin.CafeSessionClosed);
                var reply = _f.Call("UpdateReserve", _f.NewReserve(null, 2, deposits: deposits));
                Assert.Equal(-27000, (int)reply["error"]["code"]);
                Assert.Contains("CafeSession is closed", (string)reply["error"]["message"]);
            }
            finally
            {
                _f.Host.Notifications.CafeSessionOpeningSubject.OnNext((null, null));
            }
            // Checked after the finally block to prove that opening the session clears the flag.
            Assert.False(RemarkedPlugin.CafeSessionClosed);
        }

        [Fact]
        public void Reference_calls_answer_halls_tables_payment_types_and_time()
        {
            // The hall, three tables and the "Cash" payment type are the fixture's reference data.
            Assert.Equal(new[] { "Main hall" }, _f.Call("GetHalls")["result"].Select(h => (string)h["name"]));
            Assert.Equal(3, _f.Call("GetTables")["result"].Count());
            Assert.Equal("Cash", (string)_f.Call("GetPaymentTypes")["result"][0]["name"]);
            var time = DateTimeOffset.Parse((string)_f.Call("GetCurrentTime")["result"]["CurrentTime"]);
            // DateTimeOffset subtraction compares instants, so time zones cancel out; one minute
            // absorbs the call's delay.
            Assert.True(Math.Abs((time - DateTimeOffset.Now).TotalMinutes) < 1);
            Assert.NotNull(_f.Call("Ping")["result"]);
        }
    }
}
