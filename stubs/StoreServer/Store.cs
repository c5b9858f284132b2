// Stand-in for the store's backend (the mibemex online-store API): the server's state, kept in memory for the life
// of the process and seeded from data/*.json, and the business rules that compute every answer from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace StoreServer;

public sealed class Unit
{
    public int Code; public string Name; public double UpConverter = 1, DownConverter = 1, Price, PriceBeforeDiscount;
    public bool IsMainUnit, IsDefaultUnit, IsUseFractions;
}

// An item of the catalogue (CategoryType 1) or a category (group, brand...) as the client's ItemDef reads it.
public sealed record Item
{
    public string Code { get; init; }
    public int CategoryType { get; init; } = 1;
    public string BrandId { get; init; }
    public string SecondClassificationId { get; init; }
    public string Name { get; init; }
    public string EName { get; init; }
    public double Balance { get; init; }
    public double Price { get; init; }
    public double? PriceBeforeDiscount { get; init; }
    public string UnitName { get; init; }
    public string Detail { get; init; }
    public bool IsFavorite { get; init; }
    public Unit[] Units { get; init; }
    public Dictionary<string, string> FilterValues { get; init; }
    public string[] ImageURL { get; init; }
    public string DfImageURL { get; init; }
}

public sealed class Classification { public string ID, Name, EName; public string[] ImageURL; }

public sealed class Section
{
    public long SectionId; public string HeaderTitle; public int ItemLimitCount, SlidingTime, Type, DisplayOrder;
    public bool IsSecondClassificationUseSubLevel; public List<Item> Items = new();
}

public sealed class Place { public string Code, Name; public List<Place> Children = new(); }

public sealed class User
{
    public long Id; public string Email, PhoneNumber, Password, CountryCode; public bool IsOrderStopped;
    public string CommercialCustomerId; public int? CommCustomerRequestStatus; public JsonElement? CommercialCustomerInfo;
    public string FirstName, LastName; public long OnlineID, AlmohtrafID; public int AccountStatus;
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string Name;
    // server side only: verification state, the last code sent (and where), password reset stage (1 asked, 2 code valid)
    [JsonIgnore] public bool Verified; [JsonIgnore] public string Code, CodeTo; [JsonIgnore] public DateTime CodeExpires;
    [JsonIgnore] public int Reset; [JsonIgnore] public List<string> Favorites = new();
}

public sealed class Address
{
    public int ID; public string Street, SpecialMark; public bool LastUse; public long UserID;
    public string ApartmentNo, FloorNo, HomeNo, State, City, Area, AreaCode, PhoneNo, FullAddress1, FullAddress2;
}

public sealed record OrderLine(string Code, double Quantity, int UnitCode);

public sealed class Order
{
    public long OrderId, AccountId, AddressId; public string PhoneNo; public int PaymnetType;
    public List<OrderLine> Items; public DateTime? SendDate;
    public DateTime OrderDate; public int Status; public double TotalValue;
}

public sealed class Step { public int TabID, Hours; public string TabName; }

public sealed class Settings
{
    public Dictionary<string, string> Configurations = new(), ContactUs = new();
    public string LatestVersion, MinimumRequiredVersion; public int ValidationTime = 120;
    public List<Step> TrackingSteps = new(); public List<JsonElement> ActivityTypes = new();
}

public sealed class Catalogue
{
    public List<Item> Categories = new(), Items = new(); public List<Classification> Classifications = new();
    public List<Section> Sections = new(); public Dictionary<string, string> FilterTitles = new();
    public List<Place> States = new(), Governorates = new();
}

public sealed class Store
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = null, IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public readonly Catalogue Catalogue = Seed<Catalogue>("catalogue.json");
    public readonly Settings Settings = Seed<Settings>("settings.json");
    public readonly List<User> Users = Seed<List<User>>("users.json");
    public readonly List<Address> Addresses = new();
    public readonly List<Order> Orders = new();
    public readonly List<string> ErrorLogs = new();

    public Store()
    {
        Users.ForEach(u => u.Verified = true);
        Catalogue.Items = Catalogue.Items.Select(i => i.Units != null ? i : i with
        {
            Units = new[] { new Unit { Code = 1, Name = i.UnitName ?? "Piece", IsMainUnit = true, IsDefaultUnit = true, Price = i.Price } }
        }).ToList();
    }

    static T Seed<T>(string name)
    {
        using var stream = typeof(Store).Assembly.GetManifestResourceStream(name);
        return JsonSerializer.Deserialize<T>(stream, Json);
    }

    public static DateTime Now => new(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);

    static string Digits(string phone)
    {
        var d = new string((phone ?? "").Where(char.IsDigit).ToArray());
        return (d.StartsWith("20") && d.Length > 11 ? d[2..] : d).TrimStart('0');
    }

    static bool Same(string a, string b) => !string.IsNullOrWhiteSpace(a) && string.Equals(a.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    static bool SamePhone(string a, string b) => Digits(a) is { Length: > 0 } d && d == Digits(b);

    public User User(long id) => Users.Find(u => u.Id == id);
    public User UserOf(string identifier) => Users.Find(u => Same(u.Email, identifier) || SamePhone(u.PhoneNumber, identifier));

    /// <summary>The last verification code sent to the user with this id, e-mail or phone number (what an SMS or e-mail would carry).</summary>
    public string LastCode(string identifier) => (long.TryParse(identifier, out var id) ? User(id) : null)?.Code ?? UserOf(identifier)?.Code;

    public string Config(string key) => Settings.Configurations.GetValueOrDefault(key);

    double Limit(string key) => double.TryParse(Config(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;

    void SendCode(User u, string to)
    {
        u.Code = Random.Shared.Next(100000, 1000000).ToString();
        u.CodeTo = to;
        u.CodeExpires = DateTime.Now.AddSeconds(Settings.ValidationTime);
        // Nothing is sent by e-mail or SMS here: the code only reaches the console log, and
        // LastCode hands back the same value.
        Console.WriteLine($"[StoreServer] {(to?.Contains('@') == true ? "e-mail" : "SMS")} to {to} (user {u.Id}): verification code {u.Code}");
    }

    object SignUpResult(long id, int error = 0, string message = null)
        => new { Id = id, IsAccept = error == 0, Error = message, ErrorNumber = error, ValidationTime = error == 0 ? Settings.ValidationTime : 0 };

    // ---- accounts

    public object SignIn(User c)
    {
        var u = c == null ? null : Users.Find(u => u.Password == c.Password && (Same(u.Email, c.Email) || SamePhone(u.PhoneNumber, c.PhoneNumber)));
        var status = u == null ? 3 : u.Verified ? 1 : 2;
        return new { Status = status, ErrorNumber = status, IsLoggedIn = u != null, Id = u?.Id ?? 0, AgreeToTermsOfService = u != null, FlowStage = 0, accountInfoDTO = u };
    }

    public object SignUp(User n, bool commercial)
    {
        if (n == null || string.IsNullOrWhiteSpace(n.Password) || string.IsNullOrWhiteSpace(n.PhoneNumber) && string.IsNullOrWhiteSpace(n.Email))
            return SignUpResult(0, 17001, "Password and a phone number or e-mail are required");
        bool phone = Users.Any(u => SamePhone(u.PhoneNumber, n.PhoneNumber)), mail = Users.Any(u => Same(u.Email, n.Email));
        if (phone || mail)
            return SignUpResult(0, phone && mail ? 17003 : phone ? 17004 : 17005, "Account already exists");
        n.Id = n.OnlineID = Users.Select(u => u.Id).DefaultIfEmpty(1000).Max() + 1;
        n.AccountStatus = commercial ? 0 : 1;
        if (commercial) { n.CommCustomerRequestStatus = 1; n.FirstName ??= n.Name; }
        var field = Config("03004");
        n.Verified = field == "0";
        Users.Add(n);
        if (!n.Verified) SendCode(n, field == "2" || string.IsNullOrWhiteSpace(n.PhoneNumber) ? n.Email : n.PhoneNumber);
        return SignUpResult(n.Id);
    }

    public bool Resend(long userId)
    {
        var u = User(userId);
        if (u == null) return false;
        SendCode(u, u.CodeTo ?? u.PhoneNumber ?? u.Email);
        return true;
    }

    // 1 valid, 2 expired, 0 wrong code, -1 no code was sent to this user
    public int Validate(long userId, string code)
    {
        var u = User(userId);
        if (u?.Code == null) return -1;
        if (u.Code != code?.Trim()) return 0;
        if (DateTime.Now > u.CodeExpires) return 2;
        u.CodeExpires = DateTime.MinValue;
        u.Verified = true;
        if (u.Reset == 1) u.Reset = 2;
        return 1;
    }

    public object ForgotPassword(string accountData, int type)
    {
        var u = Users.Find(u => type == 2 ? Same(u.Email, accountData) : SamePhone(u.PhoneNumber, accountData));
        if (u == null) return SignUpResult(0, 17005, "No account with this identifier");
        u.Reset = 1;
        SendCode(u, accountData);
        return SignUpResult(u.Id);
    }

    public bool ChangeForgottenPassword(long accountId, string newPassword)
    {
        var u = User(accountId);
        if (u is not { Reset: 2 } || string.IsNullOrWhiteSpace(newPassword)) return false;
        u.Password = newPassword;
        u.Reset = 0;
        return true;
    }

    public object ChangePassword(long accountId, string oldPassword, string newPassword)
    {
        var u = User(accountId);
        if (u == null) return SignUpResult(0, 17007, "User not found");
        if (u.Password != oldPassword) return SignUpResult(0, 17006, "Wrong old password");
        if (string.IsNullOrWhiteSpace(newPassword)) return SignUpResult(0, 17001, "New password is required");
        u.Password = newPassword;
        return SignUpResult(u.Id);
    }

    public bool ChangePhoneNumber(long userId, string phone)
    {
        var u = User(userId);
        if (u == null || Digits(phone).Length == 0 || Users.Any(o => o != u && SamePhone(o.PhoneNumber, phone))) return false;
        u.PhoneNumber = phone;
        u.Verified = false;
        SendCode(u, phone);
        return true;
    }

    public object RequestCommercial(long userId)
    {
        var u = User(userId);
        var ok = u != null && u.CommCustomerRequestStatus != 2;
        if (ok) u.CommCustomerRequestStatus = 1;
        return new { Status = ok, Success = ok };
    }

    public int[] CheckVersion(string version)
    {
        if (!Version.TryParse(version, out var v)) return Array.Empty<int>();
        return new[] { v < Version.Parse(Settings.MinimumRequiredVersion) ? 1 : v < Version.Parse(Settings.LatestVersion) ? 2 : 3 };
    }

    // ---- catalogue

    public Item Find(int type, string code) => (type == 1 ? Catalogue.Items : Catalogue.Categories).Find(i => i.CategoryType == type && i.Code == code);

    Item View(Item i, long accountId) => i with { IsFavorite = User(accountId)?.Favorites.Contains(i.Code) == true };

    public List<Item> Items(IEnumerable<string> codes, long accountId)
        => codes.Select(c => Find(1, c)).Where(i => i != null).Select(i => View(i, accountId)).ToList();

    public List<Item> Search(string keyword, long accountId)
        => string.IsNullOrWhiteSpace(keyword) ? new() : Catalogue.Items.Where(i => i.Code == keyword.Trim()
            || new[] { i.Name, i.EName }.Any(n => n?.Contains(keyword.Trim(), StringComparison.OrdinalIgnoreCase) == true)).Select(i => View(i, accountId)).ToList();

    public List<Item> ItemsOf(int type, string code, long accountId)
        => Catalogue.Items.Where(i => type == 1 ? i.Code == code : type > 1 && i.FilterValues?.GetValueOrDefault(type.ToString()) == code)
            .Select(i => View(i, accountId)).ToList();

    public List<Classification> Classes(List<Item> items)
        => Catalogue.Classifications.Where(c => items.Any(i => i.SecondClassificationId == c.ID)).ToList();

    public object ItemsAndFilters(int type, string code, long sectionId, long accountId)
    {
        var items = ItemsOf(type, code, accountId);
        var filters = items.Where(i => i.FilterValues != null).SelectMany(i => i.FilterValues).Where(f => f.Key != type.ToString()).Distinct()
            .GroupBy(f => f.Key).ToDictionary(g => Catalogue.FilterTitles.GetValueOrDefault(g.Key) ?? g.Key, g => g.Select(f => new
            {
                CategoryType = int.Parse(f.Key), f.Value, Name = Find(int.Parse(f.Key), f.Value)?.Name ?? f.Value
            }).ToList());
        var section = Catalogue.Sections.Find(s => s.SectionId == sectionId);
        return new { Items = items, SecondClassifications = Classes(items), Filters = filters, IsSecondClassificationUseSubLevel = section?.IsSecondClassificationUseSubLevel ?? false };
    }

    public object Section(Section s, long accountId, bool all)
    {
        var items = s.Items.Select(e => Find(e.CategoryType, e.Code)).Where(i => i != null).Select(i => i.CategoryType == 1 ? View(i, accountId) : i);
        var list = (all || s.ItemLimitCount <= 0 ? items : items.Take(s.ItemLimitCount)).ToList();
        return new { s.SectionId, s.HeaderTitle, s.ItemLimitCount, s.SlidingTime, s.Type, Items = list, s.DisplayOrder, SecondClassifications = Classes(list), s.IsSecondClassificationUseSubLevel };
    }

    // ---- favourites and addresses

    public List<Item> Favorites(long accountId) => Items(User(accountId)?.Favorites ?? new(), accountId);

    public List<Item> Favorite(long accountId, string itemCode, bool add)
    {
        var u = User(accountId);
        if (u == null || Find(1, itemCode) == null) return new();
        u.Favorites.Remove(itemCode);
        if (add) u.Favorites.Add(itemCode);
        return Favorites(accountId);
    }

    public bool SaveAddress(Address a)
    {
        if (a == null || User(a.UserID) == null) return false;
        if (a.ID == 0) a.ID = Addresses.Select(x => x.ID).DefaultIfEmpty().Max() + 1;
        else if (Addresses.RemoveAll(x => x.ID == a.ID && x.UserID == a.UserID) == 0) return false;
        if (a.LastUse) Addresses.Where(x => x.UserID == a.UserID).ToList().ForEach(x => x.LastUse = false);
        Addresses.Add(a);
        return true;
    }

    // ---- orders

    static Unit UnitOf(Item i, int code) => code > 0 ? i.Units.FirstOrDefault(u => u.Code == code)
        : i.Units.FirstOrDefault(u => u.IsDefaultUnit) ?? i.Units.FirstOrDefault(u => u.IsMainUnit) ?? i.Units.FirstOrDefault();

    static double UnitPrice(Item i, Unit u) => u.Price > 0 ? u.Price : i.Price * u.UpConverter / u.DownConverter;

    public bool SaveOrder(Order o)
    {
        var u = User(o?.AccountId ?? 0);
        if (u == null || u.IsOrderStopped || Config("03007") is "true" or "1" || o.Items is not { Count: > 0 }) return false;
        double total = 0;
        foreach (var line in o.Items)
        {
            var item = Find(1, line.Code);
            var unit = item == null ? null : UnitOf(item, line.UnitCode);
            if (unit == null || line.Quantity <= 0 || line.Quantity * unit.UpConverter / unit.DownConverter > item.Balance) return false;
            total += line.Quantity * UnitPrice(item, unit);
        }
        if (Limit("03001") is > 0 and var min && total < min || Limit("03002") is > 0 and var max && total > max) return false;
        // an order id edits that order (while it is new); no id places a new one
        var old = o.OrderId != 0 ? Orders.Find(x => x.OrderId == o.OrderId && x.AccountId == u.Id) : null;
        if (o.OrderId != 0 && old?.Status != 1) return false;
        if (old == null)
        {
            o.OrderId = Orders.Select(x => x.OrderId).DefaultIfEmpty(5000).Max() + 1;
            o.OrderDate = Now;
            o.Status = 1;
            o.PhoneNo ??= u.PhoneNumber;
            Orders.Add(old = o);
        }
        else
        {
            old.Items = o.Items;
            if (o.AddressId != 0) old.AddressId = o.AddressId;
            if (o.PaymnetType != 0) old.PaymnetType = o.PaymnetType;
            old.SendDate = o.SendDate ?? old.SendDate;
        }
        old.TotalValue = total;
        Console.WriteLine($"[StoreServer] order {old.OrderId} of user {u.Id} saved: {old.Items.Count} lines, {total}");
        return true;
    }

    public object Tracked(Order o)
    {
        // steps without hours are done when the order is placed; the first step with hours is the one running
        var steps = new List<object>();
        var running = true;
        foreach (var s in Settings.TrackingSteps)
        {
            bool done = s.Hours == 0, now = !done && running;
            running &= !now;
            steps.Add(new
            {
                s.TabID, s.TabName, IsComplete = done, DisplayedOrderID = s.TabID, Comment = now && o.Status == 5 ? "Cancelled" : "",
                Date = done || now ? o.OrderDate : (DateTime?)null, MaxDate = now ? o.OrderDate.AddHours(s.Hours) : done ? o.OrderDate : (DateTime?)null
            });
        }
        return new { o.OrderId, OrderTrakingId = o.OrderId, o.OrderDate, o.TotalValue, OrderStatus = o.Status, RejectReason = (string)null, o.SendDate, StepTrakings = steps };
    }

    public List<JsonNode> OrderLines(long orderId)
        => Orders.Find(o => o.OrderId == orderId)?.Items.Select(l =>
        {
            var item = Find(1, l.Code);
            var unit = UnitOf(item, l.UnitCode);
            var node = JsonSerializer.SerializeToNode(item, Json)!.AsObject();
            node["Quantity"] = l.Quantity;
            node["UnitCode"] = unit.Code;
            node["Unit"] = JsonSerializer.SerializeToNode(unit, Json);
            return (JsonNode)node;
        }).ToList() ?? new();

    public object Cancel(long orderId)
    {
        var o = Orders.Find(o => o.OrderId == orderId);
        var ok = o?.Status is 1 or 2;
        if (ok) o.Status = 5;
        return new { IsCanceled = ok, Message = ok ? "" : o == null ? "Order not found" : "This order can no longer be cancelled" };
    }
}
