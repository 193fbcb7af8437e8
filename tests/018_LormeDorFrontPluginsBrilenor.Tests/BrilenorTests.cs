using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using LormeDor.Devices.KeyboardListener;
using LormeDor.Front.Plugins.Brilenor.Cache;
using LormeDor.Front.Plugins.Brilenor.UI;
using LormeDor.RavenLicensing;
using Resto.Front.Api.V5.Extensions;
using LormeDor.Front.Plugins.Brilenor;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;
using Servers.Brilenor;
using Servers.Sentry;
using Xunit;
using static Tests.Shared.SharedFile;
using V5 = Resto.Front.Api.V5;
using V5Exceptions = Resto.Front.Api.V5.Exceptions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brilenor.Tests
{
    public class BrilenorTests : IDisposable
    {
        /// <summary>
        /// Client ids and the card ids linked to them.
        /// </summary>
        private const string Anna = "A0000000-0000-4000-8000-00000000000A", AnnaCard = "C0000000-0000-4000-8000-000000000001";
        private const string Boris = "B0000000-0000-4000-8000-00000000000B", BorisCard = "C0000000-0000-4000-8000-000000000002";
        private static readonly Guid CappuccinoId = Guid.Parse("11111111-0000-4000-8000-000000000001");
        private static readonly Guid PromoId = Guid.Parse("11111111-0000-4000-8000-000000000004");
        // One loyalty server and one licence server for the run: the plugin reads its endpoint, timeout and pool once.
        private static readonly BrilenorLoyaltyServer Server = new BrilenorLoyaltyServer();
        /// <summary>
        /// The plugin reads the licence address once, so one licence server serves every test.
        /// </summary>
        private static readonly SentryServer Licence = new SentryServer();
        /// <summary>
        /// Shared by the run. The constructor deletes the caches so each test starts empty.
        /// </summary>
        private static readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "brilenor-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The terminals group id also serves as the shop id, in upper case.
        /// </summary>
        private static readonly Guid Group = Guid.NewGuid();

        private static ApplicationSettingsBase Settings => (ApplicationSettingsBase)typeof(Tseh85Plugin).Assembly
            .GetType("LormeDor.Front.Plugins.Brilenor.Properties.Settings").GetProperty("Default").GetValue(null);

        static BrilenorTests()
        {
            var port = Servers.Program.FreePort();
            Server.Start(port);
            var licencePort = Servers.Program.FreePort();
            Licence.Start(licencePort);
            Settings["ApiEndpoint"] = $"http://127.0.0.1:{port}/Service/api/";
            Settings["ClientID"] = "brilenor-cashdesk";
            Settings["ClientSecret"] = "stand-in-secret";
            // One second, so the 2500 ms server delay in the pooling test is a timeout.
            Settings["TimeoutSeconds"] = 1;
            // Matches the Zenrario plugin user's pin.
            Settings["PinForOperations"] = "8585";
            Settings["SentryLicense"] = $"licencekey@127.0.0.1:{licencePort}/1";
            FrontHostState.Scanner = FrontHost.Scanner.Type;
        }

        private readonly FrontHostState _host = new FrontHostState();
        private readonly Order _order;
        private Tseh85Plugin _plugin;

        public BrilenorTests()
        {
            // Reset in case an earlier test left the server slow.
            Server.DelayMilliseconds = 0;
            Directory.CreateDirectory(DataDirectory);
            foreach (var file in new[] { "cardcache.json", "purchasecache.json" })
                File.Delete(Path.Combine(DataDirectory, file));
            _host.DataDirectory = DataDirectory;
            _host.TerminalsGroupId = Group;
            _host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Касса 1" });
            _host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Cashier", Pin = "0000" });
            _host.Users.Add(new User { Id = Guid.NewGuid(), Name = "Zenrario plugin", Pin = "8585" });
            _host.ProductCategories.Add(new ProductCategory { Id = Guid.NewGuid(), Name = "Промо" });
            _host.Products.Add(new Product { Id = CappuccinoId, Name = "Капучино", Price = 200, Type = ProductType.Dish, ModifierIds = { Guid.Parse("11111111-0000-4000-8000-000000000003") } });
            _host.Products.Add(new Product { Id = Guid.Parse("11111111-0000-4000-8000-000000000002"), Name = "Круассан", Price = 150, Type = ProductType.Good });
            _host.Products.Add(new Product { Id = Guid.Parse("11111111-0000-4000-8000-000000000003"), Name = "Сироп", Price = 30, Type = ProductType.Modifier });
            _host.Products.Add(new Product { Id = PromoId, Name = "Промо-печенье", Price = 1, Type = ProductType.Good, CategoryId = _host.ProductCategories[0].Id });
            _host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Наличные", Kind = PaymentTypeKind.Cash });
            _host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Цех85", Kind = PaymentTypeKind.External, PaymentSystemKey = "Цех85" });
            _host.PaymentTypes.Add(new PaymentType { Id = Guid.NewGuid(), Name = "Zenrario Приложение", Kind = PaymentTypeKind.External, PaymentSystemKey = "Zenrario Приложение" });
            FrontHostState.Current = _host;
            _order = _host.OpenOrder();
            // Two cappuccinos at 200 make 400, from which the points and cash figures below
            // follow.
            _host.AddProduct(_order, _host.Products[0], 2);
        }

        public void Dispose()
        {
            _plugin?.Dispose();
            _listener?.Dispose();
        }

        /// <summary>Starts the plugin's parts the way its constructor does (the licence check, the caches with the cards already
        /// linked to orders, the payment systems, buttons, subscriber and the shop), all but the WPF panel: the constructor
        /// creates that through 005's UiDispatcher (Dispatcher.Invoke), which Mono lacks, so the host cannot create the plugin here.</summary>
        private void Start(params (Order Order, string Client, int? Flag, int Points)[] linked)
        {
            // One cardcache entry per linked order. With no flag: TypeProductList 1 and no paid
            // amounts. With a flag: type 2, 200 paid in the app and 50 in points.
            if (linked.Length > 0)
                File.WriteAllText(Path.Combine(DataDirectory, "cardcache.json"), "{" + string.Join(",", linked.Select(l =>
                    $"\"{l.Order.Id}\":{{\"ClientInfo\":{{\"ClientGUID\":\"{l.Client}\",\"Points\":300,\"Products\":[],\"OrderFlag\":{(l.Flag?.ToString() ?? "null")}," +
                    $"\"TypeProductList\":{(l.Flag == null ? 1 : 2)},\"PaidCart\":{(l.Flag == null ? "null" : "200")},\"PaidPoints\":{(l.Flag == null ? "null" : "50")}}},\"PointsToSpend\":{l.Points}}}")) + "}");
            // Skips the constructor. Its fields and subscriptions are set by hand below.
            _plugin = (Tseh85Plugin)FormatterServices.GetUninitializedObject(typeof(Tseh85Plugin));
            var subscriptions = new CompositeDisposable();
            var raven = new LicenseProvider((string)Settings["SentryLicense"]);
            Set(_plugin, "_subscriptions", subscriptions);
            Set(_plugin, "_raven", raven);
            raven.LicenseExpired += (EventHandler<LicenseExpiredEvent>)Delegate.CreateDelegate(typeof(EventHandler<LicenseExpiredEvent>), _plugin, "LicenseExpiredEventHandler");
            // The first check fires only after 43 200 000 ms (12 hours), so it never runs during a
            // test.
            Set(_plugin, "_checkLicenseTimer", new Timer((TimerCallback)Delegate.CreateDelegate(typeof(TimerCallback), _plugin, "TimerCallback"), null, 43200000, 43200000));
            V5.PluginContext.Notifications.SubscribeOnCafeSessionClosing((Action<V5.IReceiptPrinter, V5.UI.IProgressBar>)Delegate.CreateDelegate(
                typeof(Action<V5.IReceiptPrinter, V5.UI.IProgressBar>), _plugin, "OnCafeSessionClosing"));
            _listener = new KeyboardListener();
            _checkinCache = new OrderCheckinCache();
            var purchaseCache = new PurchaseCache();
            var processor = new PaymentProcessor(_checkinCache, purchaseCache, _listener);
            var appProcessor = new AppPaymentProcessor();
            // Registration order is the PaymentProcessors order the start-up test asserts.
            subscriptions.Add(V5.PluginContext.Operations.RegisterPaymentSystem(processor));
            subscriptions.Add(V5.PluginContext.Operations.RegisterPaymentSystem(appProcessor));
            subscriptions.Add((IDisposable)Activator.CreateInstance(PluginType("Buttons"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { _listener }, null));
            subscriptions.Add((IDisposable)Activator.CreateInstance(PluginType("OrderChangedSubscriber"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { _checkinCache, purchaseCache, processor, appProcessor }, null));
            // Registers the shop on the server under the group id.
            PluginType("WebApiClient.Tseh85WebApiClient").GetMethod("SyncShopId").Invoke(null, null);
        }

        private KeyboardListener _listener;
        private OrderCheckinCache _checkinCache;

        private static Type PluginType(string name) => typeof(Tseh85Plugin).Assembly.GetType("LormeDor.Front.Plugins.Brilenor." + name, true);

        /// <summary>
        /// A wrong field name makes GetField return null, so SetValue then throws
        /// NullReferenceException.
        /// </summary>
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>Runs the cashier's action with the typed lines as FrontHost would (`scan ...` lines go to the scanner).</summary>
        private void Run(string input, Action action)
        {
            _host.Input = new StringReader(input);
            _host.Interactive(action);
        }

        private PaymentItem PayWithPoints(string card, string points) =>
            RunResult($"scan {card}\n{points}", () => _host.AddPluginPayment(_order, "Цех85", null));

        private T RunResult<T>(string input, Func<T> action)
        {
            var result = default(T);
            // A final newline is added, so the last typed value is submitted.
            Run(input + "\n", () => result = action());
            return result;
        }

        private void PayRestInCash(Order order) => _host.AddPayment(order, _host.PaymentTypes[0], order.ResultSum - order.PaymentList.Sum(p => p.Sum), null);

        private void Press(string caption, string input) =>
            Run(input, () => _host.PluginsMenuButtons.Single(b => b.Caption == caption).Callback(_host.Operations.ViewManager));

        private static int Points(string client) => (int)Server.Client(client)["Points"];

        /// <summary>
        /// The caches are written off the test thread. Polls up to 100 × 50 ms and returns the last
        /// read even if it never matched, so the assert shows the content.
        /// </summary>
        private static string WaitForFile(string name, Func<string, bool> done)
        {
            var path = Path.Combine(DataDirectory, name);
            for (var i = 0; i < 100 && !done(ReadShared(path)); i++)
                Thread.Sleep(50);
            return ReadShared(path);
        }

        [Fact]
        public void StartUpRegistersThePaymentSystemsAndButtonsAndSetsTheShop()
        {
            Start();

            Assert.Equal(new[] { "Цех85", "Zenrario Приложение" }, _host.PaymentProcessors.Select(p => p.PaymentSystemKey));
            Assert.Equal(3, _host.PluginsMenuButtons.Count(b => b.Caption.StartsWith("Zenrario: ")));
            // The shop is keyed by the group id in upper case.
            Assert.True(Server.Shops.ContainsKey(Group.ToString().ToUpperInvariant()));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PayingWithPointsSpendsThemAndAReturnOrEmergencyCancelGivesThemBack(bool emergency)
        {
            Start();
            var before = Points(Anna);

            var payment = PayWithPoints(AnnaCard, "50");
            PayRestInCash(_order);
            Run("", () => _host.PayOrder(_order));

            Assert.Equal(50, payment.Sum);
            Assert.Equal(before - 50 + 17, Points(Anna)); // 5 % of the 350 paid otherwise
            Assert.Contains(_order.Id.ToString(), WaitForFile("purchasecache.json", c => c?.Contains(_order.Id.ToString()) == true));
            var processor = _host.PaymentProcessorOf("Цех85");
            if (emergency)
                processor.EmergencyCancelPayment(50, _order.Id, payment.PaymentType.Id, Guid.NewGuid(), null, _host.Users[0], null, _host.Operations.ViewManager, null);
            else
                Run("", () => _host.ReturnPluginPayments(_order));
            Assert.Equal(before, Points(Anna));
        }

        [Fact]
        public void PointsAboveTheBalanceAreAskedAgain()
        {
            Start();

            // 50 is over Boris's 20 points, so the amount is asked again. The balance popup is
            // shown for both tries.
            var payment = PayWithPoints(BorisCard, "50\n20");

            Assert.Equal(20, payment.Sum);
            Assert.Equal(2, _host.Printed.Count(l => l.StartsWith("[POPUP] Бонусов на счету: 20")));
        }

        [Theory]
        [InlineData("scan C9999999-0000-4000-8000-000000000009\n", "Карта не зарегистрирована в системе лояльности")]
        [InlineData("scan not-a-qr-code\n", "Штрих-код не просканирован")]
        public void AnUnknownOrMissingCardAddsNoPayment(string input, string message)
        {
            Start();

            var error = Record.Exception(() => Run(input, () => _host.AddPluginPayment(_order, "Цех85", null)));

            Assert.IsType<V5Exceptions.PaymentActionFailedException>(error);
            Assert.Equal(message, error.Message);
            Assert.Empty(_order.PaymentList);
        }

        [Fact]
        public void DeletingTheLinkedCardUnlinksItAndAddsNoPayment()
        {
            Start((_order, Anna, null, 10));

            Record.Exception(() => Run("1\n", () => _host.AddPluginPayment(_order, "Цех85", null)));

            Assert.Empty(_order.PaymentList);
            Assert.DoesNotContain(_order.Id.ToString(), WaitForFile("cardcache.json", c => c?.Contains(_order.Id.ToString()) == false));
        }

        [Fact]
        public void WithoutALinkedCardTheLoyaltyPaymentIsRefusedAndPromoItemsAreRemoved()
        {
            Start();
            var promo = _host.AddProduct(_order, _host.Products.Single(p => p.Id == PromoId), 1);

            // Adds the payment item directly, bypassing the plugin payment dialog, for 400 on the
            // Цех85 type.
            var error = Record.Exception(() => Run("", () => _host.Operations.AddPaymentItem(400, null, _host.PaymentTypes[1], _order, _host.Users[0])));

            // The promo items go, then 005's WPF message box would tell the cashier: WPF does not run under Mono, so the step
            // ends there (on Windows it ends with PaymentActionCancelledException); either way the payment is not added.
            Assert.Contains("Dispatcher.Invoke", error.Message);
            Assert.True(promo.Deleted);
            Assert.Empty(_order.PaymentList);
        }

        [Fact]
        public void TheAppPaymentTypeCollectsNoData()
        {
            Start();

            var error = Record.Exception(() => Run("", () => _host.AddPluginPayment(_order, "Zenrario Приложение", null)));

            Assert.IsType<V5Exceptions.PaymentActionCancelledException>(error);
            Assert.Empty(_order.PaymentList);
        }

        [Fact]
        public void TheNomenclatureButtonUploadsDishesGoodsAndTheirModifiers()
        {
            Start();

            Press("Zenrario: Выгрузка номенклатуры", "");

            // Codes are product ids. All four products, including the modifier and the promo item,
            // are uploaded.
            var codes = Server.Nomenclature(Group.ToString().ToUpperInvariant()).Select(p => (string)p["Code"]).OrderBy(c => c);
            Assert.Equal(_host.Products.Select(p => p.Id.ToString()).OrderBy(c => c), codes);
        }

        [Fact]
        public void RegisteringANewClientBindsThePhoneToTheScannedCard()
        {
            Start();
            var card = Guid.NewGuid().ToString().ToUpperInvariant();

            Press("Zenrario: Регистрация нового клиента", $"phone:+79007778899\nscan {card}\n");

            // The phone is stored as a number without the plus sign.
            Assert.Equal(79007778899, (long)Server.Client(card)["Phone"]);
            Assert.Contains("[NOTIFICATION Zenrario] Карта зарегистрирована", _host.Printed);
        }

        [Fact]
        public void TheServersErrorTextIsShownWhenThePhoneIsTaken()
        {
            Start();

            Press("Zenrario: Регистрация нового клиента", $"phone:+79001112233\nscan {Guid.NewGuid()}\n");

            Assert.Contains(_host.Printed, l => l.Contains("Не удалось зарегистрировать карту, Клиент 79001112233 уже зарегистрирован"));
        }

        [Fact]
        public void ANewCardReplacesTheSwipedOldOne()
        {
            Start();
            var card = Guid.NewGuid().ToString().ToUpperInvariant();

            Press("Zenrario: Выдача новой карты", $"card:7770002\nscan {card}\n");

            Assert.Equal(Boris, (string)Server.Client(card)["ClientGUID"]);
            Assert.Contains("[NOTIFICATION Zenrario] Карта заменена", _host.Printed);
        }

        [Fact]
        public void ThePaymentScreenAddsTheAppPaidSumAndPointsOfAMobilePreOrderAndClosingSendsIt()
        {
            // Flag 5 makes this a mobile pre-order. 200 app sum + 50 points + 150 cash cover the
            // 400 order.
            Start((_order, Anna, 5, 0));

            Run("", () => _host.NavigateToPaymentScreen(_order));
            PayRestInCash(_order);
            Run("", () => _host.PayOrder(_order));

            Assert.Equal(new[] { ("Zenrario Приложение", 200m), ("Цех85", 50m), ("Наличные", 150m) }, _order.PaymentList.Select(p => (p.PaymentType.Name, p.Sum)));
            var sent = Server.Purchases.First();
            Assert.Equal(5, (int)sent["Purchase"]["OrderFlag"]);
            Assert.Equal(50, (int)sent["Spent"]);
            Assert.Empty(Server.Client(Anna)["AppOrders"]);
        }

        [Fact]
        public void AFailingPromoCheckOnTheWayToPaymentDropsTheLinkAndThePayments()
        {
            Start((_order, Boris, null, 0));
            _host.AddProduct(_order, _host.Products.Single(p => p.Id == PromoId), 1);
            PayRestInCash(_order);

            Run("", () => _host.NavigateToPaymentScreen(_order));

            Assert.Empty(_order.PaymentList);
            // The card link is removed from cardcache.json as well.
            Assert.DoesNotContain(_order.Id.ToString(), WaitForFile("cardcache.json", c => c?.Contains(_order.Id.ToString()) == false));
        }

        [Fact]
        public void ATimedOutPurchaseIsPooledAndSentWithTheNextClosedOrder()
        {
            var next = _host.OpenOrder();
            _host.AddProduct(next, _host.Products[0], 1);
            Start((_order, Boris, null, 0), (next, Boris, null, 0));
            var before = Server.Purchases.Count;

            // Above the one-second timeout, so the first purchase goes to pool.json.
            Server.DelayMilliseconds = 2500;
            PayRestInCash(_order);
            Run("", () => _host.PayOrder(_order));
            Assert.Contains(Boris, WaitForFile("pool.json", c => c?.Contains(Boris) == true));
            Thread.Sleep(3000); // the pool's own try while the service still stalls

            Server.DelayMilliseconds = 0;
            PayRestInCash(next);
            Run("", () => _host.PayOrder(next));

            // The next close empties the pool, and both purchases reach the server.
            Assert.Equal("[]", WaitForFile("pool.json", c => c == "[]"));
            Assert.Equal(before + 2, Server.Purchases.Count);
        }

        [Fact]
        public void DeletingAnOpenOrderWithAPaidPurchaseCancelsIt()
        {
            Start();
            var before = Points(Anna);
            var payment = PayWithPoints(AnnaCard, "30");
            // Pays directly, so a paid purchase exists while the order is still open.
            _host.PaymentProcessorOf("Цех85").Pay(30, _order, payment, Guid.NewGuid(), null, _host.Users[0], _host.Operations, null, _host.Operations.ViewManager, null);
            Assert.NotEqual(before, Points(Anna));

            // The status changes first, then the change is announced, as the host does.
            _order.Status = OrderStatus.Deleted;
            _host.OrderChanged(_order);

            Assert.Equal(before, Points(Anna));
        }

        [Fact]
        public void TheLicenceRefusedAtSessionClosingDisposesThePluginAndTheCachesAreCleared()
        {
            Start((_order, Anna, null, 10));
            Assert.True(File.Exists(Path.Combine(DataDirectory, "cardcache.json")));

            // The licence check made at session closing is refused here.
            _host.CloseCafeSession();

            Assert.Contains("[ERROR Zenrario] Лицензионное ограничение!", _host.Printed);
            Assert.Empty(_host.PaymentProcessors);
            Assert.Empty(_host.PluginsMenuButtons);
            // cardcache.json is removed and purchasecache.json is reset to an empty object.
            Assert.Null(WaitForFile("cardcache.json", c => c == null));
            Assert.Equal("{}", WaitForFile("purchasecache.json", c => c == "{}"));
        }
        [Fact]
        public void AQrScannedOnTheOrderEditScreenLinksTheClientToTheOrder()
        {
            Start();
            // The panel as its constructor leaves it on the order edit screen (OnScreenChanged); showing it needs WPF.
            var panel = (FloatingWindow)FormatterServices.GetUninitializedObject(typeof(FloatingWindow));
            Set(panel, "_checkinCache", _checkinCache);
            Set(panel, "_currentOrder", (V5.Data.Orders.IOrder)_order);
            // The handler is wired as the panel's constructor would wire it.
            _listener.NewText += (EventHandler<NewStringEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<NewStringEventArgs>), panel, "CardReaded");

            // The suffix after the dot is the order flag. It also makes the order type 2, as
            // asserted below.
            FrontHost.Scanner.Type(AnnaCard + ".5");

            Assert.True(_checkinCache.TryGetById(_order.Id, out var checkin));
            Assert.Equal((Anna, 5, 2), (checkin.ClientInfo.Id, checkin.ClientInfo.OrderFlag, (int)checkin.ClientInfo.OrderType));
        }
    }
}
