// Stand-in for the store's backend (the mibemex online-store API): the HTTP host and the routes the client calls.
// It listens on 127.0.0.1 and is reached as a proxy (absolute request targets such as
// GET http://store-server.example:9010/mibemex/api/...), so the app keeps its own host names and port.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace StoreServer;

/// <summary>
/// Serves the store API over HTTP on the loopback address, with every route under one group and
/// backed by one Store instance. Start builds the app, maps the routes, starts it and reads back
/// the real port, so port 0 yields a free one. Each mapped route reads query values or a JSON body
/// and hands them to Store; the result is serialised while holding a lock on that Store and
/// returned with status 200. A missing or non-numeric query number becomes 0, and a body that fails
/// JSON parsing reaches its handler as the type's default. Disposing the host stops and releases
/// the app.
/// </summary>
record Favorite(long CustomerAccId, string ItemCode);

record ErrorLog(string TextLog, string AppVersion);

record PasswordChange(long AccountId, string OldPassword, string NewPassword);

public sealed class StoreServerHost : IAsyncDisposable, IDisposable
{
    public WebApplication App { get; private init; }
    public Store Store { get; private init; }
    public int Port { get; private init; }

    public static async Task Main(string[] args)
    {
        await using var host = Start(args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 9010);
        var stop = new TaskCompletionSource();
        Action<PosixSignalContext> onSignal = c => { c.Cancel = true; stop.TrySetResult(); };
        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal);
        using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal);
        await stop.Task;
    }

    /// <summary>Starts the server on 127.0.0.1 (port 0 takes a free port) with fresh state from the seed data.</summary>
    public static StoreServerHost Start(int port)
    {
        // an empty builder: no configuration files to watch, no framework logging; the server prints its own lines
        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
        builder.Services.AddRoutingCore();
        builder.WebHost.UseKestrelCore().ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
        var app = builder.Build();
        var store = new Store();
        Map(app, store);
        app.StartAsync().GetAwaiter().GetResult();
        var host = new StoreServerHost { App = app, Store = store, Port = new Uri(app.Urls.First()).Port };
        Console.WriteLine($"[StoreServer] listening on http://127.0.0.1:{host.Port}");
        return host;
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }

    public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();

    static string Q(HttpRequest r, string key) => r.Query[key].ToString();

    static long N(HttpRequest r, string key) => long.TryParse(Q(r, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;

    static void Map(WebApplication app, Store s)
    {
        var api = app.MapGroup("/mibemex/api");

        // every answer is 200 with JSON computed under the store's lock; business failures are in the body
        IResult Answer(Func<object> answer)
        {
            string json;
            lock (s) json = JsonSerializer.Serialize(answer(), Store.Json);
            return Results.Text(json, "application/json; charset=utf-8");
        }

        void Get(string route, Func<HttpRequest, object> answer) => api.MapGet(route, (HttpRequest r) => Answer(() => answer(r)));

        void Post<T>(string route, Func<T, object> answer) => api.MapPost(route, async (HttpRequest r) =>
        {
            T body = default;
            try { body = await JsonSerializer.DeserializeAsync<T>(r.Body, Store.Json); }
            catch (JsonException) { }
            return Answer(() => answer(body));
        });

        // the directory: the host it names is this server's own, as the request reached it
        Get("Server/GetOnlineServerByCustomer", r => new { OnlineAddress = r.Host.Host });

        Post<User>("OnlineStoreCustomer/SignIn", s.SignIn);
        Post<User>("OnlineStoreCustomer/SignUp", u => s.SignUp(u, false));
        Post<User>("OnlineStoreCustomer/CommercialSignUp", u => s.SignUp(u, true));
        Get("OnlineStoreCustomer/ResendSMS", r => s.Resend(N(r, "userId")));
        Get("OnlineStoreCustomer/PhoneNumberValidation", r => s.Validate(N(r, "userId"), Q(r, "code")));
        Get("OnlineStoreCustomer/ForgotPasswordRequset", r => s.ForgotPassword(Q(r, "accountData"), (int)N(r, "type")));
        Post<PasswordChange>("OnlineStoreCustomer/ChangePasswordForgotten", b => s.ChangeForgottenPassword(b?.AccountId ?? 0, b?.NewPassword));
        Post<PasswordChange>("OnlineStoreCustomer/ChangeAccountPassword", b => s.ChangePassword(b?.AccountId ?? 0, b?.OldPassword, b?.NewPassword));
        Get("OnlineStoreCustomer/ChangePhoneNumber", r => s.ChangePhoneNumber(N(r, "userId"), Q(r, "newPhoneNumber")));
        Get("OnlineStoreCustomer/GetAccountInfo", r => s.User(N(r, "userId")));
        Get("OnlineStoreCustomer/RequestCommercialCustomer", r => s.RequestCommercial(N(r, "userId")));
        Get("OnlineStoreCustomer/GetActivityType", r => s.Settings.ActivityTypes);

        Get("Configuration/GetConfigurations", r => s.Settings.Configurations);
        Get("MobileConfiguration/GetContactUsInfo", r => s.Settings.ContactUs);
        Get("AppVersionChecker/Check", r => s.CheckVersion(Q(r, "AppVersion")));

        Get("Sections/GetSections", r => s.Catalogue.Sections.Select(x => s.Section(x, N(r, "accountId"), false)).ToList());
        Get("Sections/GetAllSectionItems", r => s.Catalogue.Sections.Where(x => x.SectionId == N(r, "sectionId")).Select(x => s.Section(x, N(r, "accountId"), true)).FirstOrDefault());
        Get("Sections/GetListOfItems", r => r.Query.ContainsKey("sectionId")
            ? s.ItemsAndFilters((int)N(r, "categoryType"), Q(r, "categoryCode"), N(r, "sectionId"), N(r, "accountId"))
            : s.ItemsOf((int)N(r, "categoryType"), Q(r, "categoryCode"), N(r, "accountId")));
        Get("Sections/GetItemByCode", r => s.Items(new[] { Q(r, "itemCode") }, N(r, "accountId")).FirstOrDefault());
        Get("Sections/GetItemByName", r => s.Search(Q(r, "keyword"), N(r, "accountId")));
        Post<string[]>("CartItems/GetListOfCartItems", codes => s.Items(codes ?? Array.Empty<string>(), 0));

        Get("FavoriteItems/GetFavoriteItems", r => s.Favorites(N(r, "CustomerId")));
        Post<Favorite>("FavoriteItems/AddItemToFavorites", b => s.Favorite(b?.CustomerAccId ?? 0, b?.ItemCode, true));
        Post<Favorite>("FavoriteItems/DeleteItemInFavorite", b => s.Favorite(b?.CustomerAccId ?? 0, b?.ItemCode, false));

        Get("Addresses/Get", r => s.Addresses.Where(a => a.UserID == N(r, "CustomerId")).ToList());
        Post<Address>("Addresses/Save", a => s.SaveAddress(a));
        Get("State/GetStates", r => Places(s.Catalogue.States));
        Get("State/GetAreas", r => Places(s.Catalogue.States.Find(p => p.Code == Q(r, "stateId"))?.Children));
        Get("State/GetGovernorates", r => Places(s.Catalogue.Governorates));
        Get("State/GetCities", r => Places(s.Catalogue.Governorates.Find(p => p.Code == Q(r, "governorateId"))?.Children));
        Get("State/GetRegions", r => Places(s.Catalogue.Governorates.SelectMany(p => p.Children).FirstOrDefault(p => p.Code == Q(r, "cityId"))?.Children));

        Post<Order>("OnlineOrder/Save", o => s.SaveOrder(o));
        Get("OnlineOrder/GetOrderTrakingByCustmID", r => s.Orders.Where(o => o.AccountId == N(r, "CustomerId")).Select(s.Tracked).ToList());
        Get("OnlineOrder/GetOrderDetail", r => s.OrderLines(N(r, "OrderId")));
        Get("OnlineOrder/CancelingOrder", r => s.Cancel(N(r, "orderId")));

        Post<ErrorLog>("LogError/SaveLog", b =>
        {
            s.ErrorLogs.Add(b?.TextLog);
            Console.WriteLine($"[StoreServer] error log from app {b?.AppVersion}: {b?.TextLog?.Length ?? 0} characters");
            return true;
        });
    }

    static object Places(List<Place> places) => (places ?? new()).Select(p => new { p.Code, p.Name }).ToList();
}
