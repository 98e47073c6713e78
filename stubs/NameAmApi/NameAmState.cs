// Stands in for the Name.am API: its state in memory, seeded from seed.json, and the work of each call.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace NameAmApi;

public sealed partial class NameAmState
{
    private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
    private static readonly string[] Switches = ["whoIsPrivacyStatus", "transferLock", "autoRenew"];
    private static readonly string[] Contacts = ["registrantContacts", "administrativeContacts", "technicalContacts", "billingContacts"];

    private readonly Lock gate = new();
    private readonly JsonObject account;
    private readonly int pageSize;
    private readonly JsonArray products;
    private readonly HashSet<string> premium;
    private readonly Dictionary<string, JsonObject> elsewhere;
    private readonly List<JsonObject> domains;
    private readonly HashSet<string> tokens = [];
    private readonly Dictionary<string, string> transferCodes = [];

    private NameAmState(JsonObject seed)
    {
        account = seed["account"]!.AsObject();
        pageSize = (int)seed["pageSize"]!;
        products = seed["products"]!.AsArray();
        premium = [.. seed["premium"]!.AsArray().Select(name => (string)name!)];
        elsewhere = seed["elsewhere"]!.AsArray().ToDictionary(row => (string)row!["domain"]!, row => row!.AsObject());
        domains = [.. seed["domains"]!.AsArray().Select(row => row!.AsObject())];
    }

    public static NameAmState Load(string path) => new(JsonNode.Parse(File.ReadAllText(path))!.AsObject());

    public bool Accepts(string bearer)
    {
        lock (gate)
        {
            return tokens.Contains(bearer) || bearer == (string)account["apiKey"]!;
        }
    }

    public IResult Login(JsonObject login)
    {
        lock (gate)
        {
            if (Text(login, "email") != (string)account["email"]! || Text(login, "password") != (string)account["password"]!)
            {
                return Results.Json(new { message = "The email or the password is wrong." }, statusCode: 401);
            }

            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            tokens.Add(token);
            return Results.Json(new { accessToken = token });
        }
    }

    public IResult User()
    {
        lock (gate)
        {
            return Results.Json(new JsonObject
            {
                ["email"] = (string)account["email"]!,
                ["balance"] = (decimal)account["balance"]!,
                ["currency"] = (string)account["currency"]!,
            });
        }
    }

    /// <summary>One row a name whose TLD is offered; a disabled TLD's names are not valid.</summary>
    public IResult Check(JsonArray checks)
    {
        lock (gate)
        {
            var rows = new JsonArray();
            foreach (var check in checks)
            {
                var name = Text(check, "domain")?.ToLowerInvariant();
                if (name is null || Product(Text(check, "tld")) is not { } product)
                {
                    continue;
                }

                var enabled = (bool)product["enabled"]!;
                rows.Add(new JsonObject
                {
                    ["domain"] = name,
                    ["available"] = enabled && !IsHeld(name),
                    ["premium"] = enabled && premium.Contains(name),
                    ["valid"] = enabled,
                });
            }

            return Results.Json(rows);
        }
    }

    public IResult List(int page)
    {
        lock (gate)
        {
            var totalPages = Math.Max(1, (domains.Count + pageSize - 1) / pageSize);
            if (page < 1)
            {
                return Results.Json(new { message = "The page is out of range." }, statusCode: 422);
            }

            return Results.Json(new JsonObject
            {
                ["docs"] = new JsonArray([.. domains.Skip((page - 1) * pageSize).Take(pageSize).Select(row => row.DeepClone())]),
                ["hasNextPage"] = page < totalPages,
                ["totalPages"] = totalPages,
            });
        }
    }

    /// <summary>Charges each item's plan and carries it out; the first item that cannot be bought ends the call.</summary>
    public IResult Purchase(JsonArray items)
    {
        lock (gate)
        {
            foreach (var item in items)
            {
                if (Buy(item!.AsObject()) is { } refusal)
                {
                    return refusal;
                }
            }

            return Results.Json(new { status = "paid" });
        }
    }

    /// <summary>Changes only what the body carries.</summary>
    public IResult Update(string name, JsonObject change)
    {
        lock (gate)
        {
            if (Owned(name) is not { } row)
            {
                return NotFound();
            }

            foreach (var (key, value) in change)
            {
                var valid = key switch
                {
                    _ when Switches.Contains(key) => value is JsonValue flag && flag.TryGetValue<bool>(out _),
                    _ when Contacts.Contains(key) => value is JsonObject,
                    "nameServers" => value is JsonArray hosts && hosts.All(host => !string.IsNullOrWhiteSpace(Text(host, "hostname"))),
                    "records" => value is JsonArray records && records.All(record =>
                        Text(record, "type") is { Length: > 0 } && Text(record, "name") is not null
                        && Text(record, "content") is not null && record!["ttl"] is JsonValue),
                    "dnsSec" => value is JsonArray entries && entries.All(entry => entry!["tag"] is JsonValue
                        && entry["algorithm"] is JsonValue && entry["digestType"] is JsonValue
                        && !string.IsNullOrWhiteSpace(Text(entry, "digest"))),
                    _ => false,
                };
                if (!valid)
                {
                    return Results.Json(new { message = $"The member {key} cannot be taken." }, statusCode: 422);
                }
            }

            foreach (var (key, value) in change)
            {
                row[key] = key switch
                {
                    "records" => new JsonArray([.. value!.AsArray().Select(record => new JsonObject
                    {
                        ["type"] = Text(record, "type")!.ToUpperInvariant(),
                        ["name"] = Text(record, "name"),
                        ["content"] = Text(record, "content"),
                        ["ttl"] = record!["ttl"]!.DeepClone(),
                        ["priority"] = record["priority"]?.DeepClone(),
                    })]),
                    "dnsSec" => new JsonArray([.. value!.AsArray().Select(entry => new JsonObject
                    {
                        ["tag"] = entry!["tag"]!.DeepClone(),
                        ["algorithm"] = entry["algorithm"]!.DeepClone(),
                        ["digestType"] = entry["digestType"]!.DeepClone(),
                        ["digest"] = Text(entry, "digest"),
                    })]),
                    _ => value!.DeepClone(),
                };
            }

            return Results.Json(row.DeepClone());
        }
    }

    /// <summary>The code is released only while the transfer lock is off; it stays the same once made.</summary>
    public IResult TransferCode(string name)
    {
        lock (gate)
        {
            if (Owned(name) is not { } row)
            {
                return NotFound();
            }

            if ((bool?)row["transferLock"] ?? false)
            {
                return Results.Json(new { transferCode = "" });
            }

            var key = ((string)row["domain"]!).ToLowerInvariant();
            if (!transferCodes.TryGetValue(key, out var code))
            {
                code = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
                transferCodes[key] = code;
            }

            return Results.Json(new { transferCode = code });
        }
    }

    public IResult Products()
    {
        lock (gate)
        {
            return Results.Json(new JsonArray([.. products
                .Where(product => (bool)product!["enabled"]!)
                .Select(product => new JsonObject { ["tld"] = Text(product, "tld"), ["plans"] = product!["plans"]!.DeepClone() })]));
        }
    }

    private IResult? Buy(JsonObject item)
    {
        var name = Text(item, "domain")?.ToLowerInvariant() ?? "";
        var plan = PlanId().Match(Text(item["plan"], "_id") ?? "");
        if (!plan.Success || Product(Text(item, "name")) is not { } product || !(bool)product["enabled"]!
            || !name.EndsWith("." + Text(product, "tld"), StringComparison.Ordinal))
        {
            return Declined("The plan or the zone is not offered.");
        }

        var years = int.Parse(plan.Groups[1].Value, CultureInfo.InvariantCulture);
        var behavior = plan.Groups[2].Value;
        var price = product["plans"]!.AsArray()
            .Where(candidate => Text(candidate, "behavior") == behavior && (int)candidate!["duration"]! == years)
            .Select(candidate => (decimal?)candidate!["currentPrice"])
            .FirstOrDefault();
        if (price is null)
        {
            return Declined("The plan is not offered.");
        }

        var owned = Owned(name);
        var held = elsewhere.GetValueOrDefault(name);
        IResult? refusal = behavior switch
        {
            "register" when IsHeld(name) || premium.Contains(name) =>
                Results.Json(new { message = "The domain is not available." }, statusCode: 409),
            "transfer" when owned is not null => Results.Json(new { message = "The domain is already yours." }, statusCode: 409),
            "transfer" when held is null => NotFound(),
            "transfer" when Text(held, "transferCode") is not { } code || code != Text(item, "transferCode") =>
                Declined("The transfer code is wrong."),
            "renew" when owned is null => NotFound(),
            "renew" when NameAmDate(owned["expiration"]) is null => Declined("The domain has no expiry to renew."),
            "register" or "transfer" when item["registrantContacts"] is not JsonObject => Declined("The registrant is missing."),
            _ => null,
        };
        if (refusal is not null)
        {
            return refusal;
        }

        var balance = (decimal)account["balance"]!;
        if (balance < price)
        {
            return Results.Json(new { message = "The balance is too low." }, statusCode: 402);
        }

        account["balance"] = balance - price.Value;
        var now = DateTime.UtcNow;
        if (behavior == "renew")
        {
            owned!["expiration"] = NameAmDate(owned["expiration"])!.Value.AddYears(years).ToString(DateFormat, CultureInfo.InvariantCulture);
            return null;
        }

        var row = new JsonObject
        {
            ["domain"] = name,
            ["status"] = behavior == "register" ? "active" : "pending",
            ["registered"] = behavior == "register" ? now.ToString(DateFormat, CultureInfo.InvariantCulture) : Text(held, "registered"),
            ["expiration"] = behavior == "register" ? now.AddYears(years).ToString(DateFormat, CultureInfo.InvariantCulture) : null,
            ["records"] = new JsonArray(),
            ["dnsSec"] = new JsonArray(),
            ["whoIsPrivacyStatus"] = false,
            ["transferLock"] = true,
            ["autoRenew"] = false,
            ["nameServers"] = item["nameServers"]?.DeepClone() ?? new JsonArray(),
        };
        foreach (var role in Contacts)
        {
            row[role] = item[role]?.DeepClone();
        }

        elsewhere.Remove(name);
        domains.Add(row);
        return null;
    }

    private JsonObject? Owned(string name) =>
        domains.FirstOrDefault(row => string.Equals((string?)row["domain"], name, StringComparison.OrdinalIgnoreCase));

    private bool IsHeld(string name) => Owned(name) is not null || elsewhere.ContainsKey(name);

    private JsonObject? Product(string? tld) => products
        .FirstOrDefault(product => string.Equals(Text(product, "tld"), tld?.Trim('.'), StringComparison.OrdinalIgnoreCase))?
        .AsObject();

    private static string? Text(JsonNode? node, string member) =>
        node is JsonObject row && row[member] is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;

    private static DateTime? NameAmDate(JsonNode? value) =>
        DateTime.TryParseExact((string?)value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date
            : null;

    private static IResult NotFound() => Results.Json(new { message = "No such domain." }, statusCode: 404);

    private static IResult Declined(string message) => Results.Json(new { message }, statusCode: 422);

    [GeneratedRegex(@"^(\d+)_year_(register|transfer|renew)$")]
    private static partial Regex PlanId();
}
