// Stand-in for the LinenHub API's database and the workflow server's store: the in-memory data,
// loaded at start from seed.json. Callers lock the Store instance around every read and write.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Common.Core.Models;

namespace Backend;

public class Store
{
    public List<Region> Regions { get; set; } = [];
    public List<BillingRegion> BillingRegions { get; set; } = [];
    public List<Customer> Customers { get; set; } = [];
    public List<User> Users { get; set; } = [];
    public List<Product> Products { get; set; } = [];
    public List<Device> Devices { get; set; } = [];
    public List<Event> Events { get; set; } = [];
    public List<Notification> Notifications { get; set; } = [];
    public List<Role> Roles { get; set; } = [];
    public List<Permission> Permissions { get; set; } = [];
    public List<PreBillingSummary> PreBillingSummaries { get; set; } = [];
    public List<Workflow> WorkflowDefinitions { get; set; } = [];
    public List<WorkflowRun> WorkflowInstances { get; set; } = [];
    public List<EmailRequest> EmailRequests { get; set; } = [];
    public List<AuditEntry> AuditEntries { get; set; } = [];

    public static readonly JsonSerializerOptions SeedJson = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
        ReadCommentHandling = JsonCommentHandling.Skip,
    };

    /// <summary>Finds seed.json beside the app (content root first, then the output folder).</summary>
    public static string FindSeed(string contentRoot) =>
        new[] { Path.Combine(contentRoot, "seed.json"), Path.Combine(AppContext.BaseDirectory, "seed.json") }
            .FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("seed.json not found", "seed.json");

    /// <summary>
    /// Reads the seed and turns its relative dates (days before today) into dates, so the data is
    /// always recent. Status and settings JSON are checked against Common's types and stored as the
    /// text the app deserialises.
    /// </summary>
    public static Store Load(string path, DateTime now)
    {
        // Wall-clock times without a zone, as the app's pickers produce them.
        now = DateTime.SpecifyKind(now, DateTimeKind.Unspecified);
        var text = File.ReadAllText(path)
            .Replace("{today}", now.ToString("dd/MM/yyyy"))
            .Replace("{now}", now.ToString("s"));
        var store = JsonSerializer.Deserialize<Store>(text, SeedJson) ?? throw new InvalidDataException("empty seed");

        foreach (var e in store.Events)
        {
            var stamp = now.Date.AddDays(-e.DaysAgo).Add(TimeSpan.Parse(e.Time ?? "00:00"));
            // Today's events later than now are moved to now, so nothing lies in the future.
            e.TimeStamp = stamp > now ? now : stamp;
            e.RegionId = store.Customers.First(c => c.Id == e.CustomerId).RegionId;
        }
        foreach (var p in store.PreBillingSummaries)
        {
            p.StartDate = now.Date.AddDays(-p.StartDaysAgo);
            p.EndDate = now.Date.AddDays(-p.EndDaysAgo);
            p.StatementDate = now.Date.AddDays(-p.StatementDaysAgo);
        }
        foreach (var d in store.Devices)
        {
            d.StatusData = Normalise<PortalStatus>(d.Status);
            d.FleetStatusData = Normalise<BalenaCloudSDK.Model.Device>(d.FleetStatus);
            d.SettingsData = d.TypeCode switch
            {
                DeviceType.LinenStation => Normalise<Common.Core.Models.AppSettings.LinenStationAppSettings>(d.Settings),
                DeviceType.MultiSoilHamper => Normalise<Common.Core.Models.AppSettings.MultiSoilAppSettings>(d.Settings),
                _ => null,
            };
            d.Status = d.FleetStatus = d.Settings = null;
        }
        return store;
    }

    /// <summary>Reads seed JSON as T and writes it back with default options (the app's way).</summary>
    static string? Normalise<T>(JsonNode? node) =>
        node is null ? null : JsonSerializer.Serialize(node.Deserialize<T>(SeedJson) ?? throw new InvalidDataException($"bad {typeof(T).Name}"));

    readonly Dictionary<Type, int> _lastIds = [];

    /// <summary>A new id for the table, never one that was used before (also not a deleted row's).</summary>
    public int NextId<T>(IEnumerable<T> items, Func<T, int> id)
    {
        var next = Math.Max(_lastIds.GetValueOrDefault(typeof(T)), items.Select(id).DefaultIfEmpty(0).Max()) + 1;
        _lastIds[typeof(T)] = next;
        return next;
    }
}

public class Region
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public class BillingRegion
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public int ParentRegionId { get; set; }
}

public class Customer
{
    public int Id { get; set; }
    public string Company { get; set; } = "";
    public string CustomerCode { get; set; } = "";
    public string? Email { get; set; }
    public bool Enabled { get; set; }
    public string? Tag { get; set; }
    public int RegionId { get; set; }
    public int BillingRegionId { get; set; }
    public bool OnHold { get; set; }
    public bool IsStaff { get; set; }
    public bool TestCustomer { get; set; }

    public IEnumerable<string> Tags => (Tag ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}

/// <summary>
/// Admin users and customer users are one table told apart by Discriminator ("AdminUser" or
/// "CustomerUser"), as the pages read it.
/// </summary>
public class User
{
    public int Id { get; set; }
    public string Discriminator { get; set; } = "CustomerUser";
    public string? AuthId { get; set; }
    public string? FirstName { get; set; }
    public string? Surname { get; set; }
    public string? Email { get; set; }
    public string? Mobile { get; set; }
    public string? AccessCode { get; set; }
    public bool AccessLH { get; set; }
    public bool AccessWeb { get; set; }
    public bool Enabled { get; set; }
    public int? CustomerId { get; set; }
    public List<int> AllowedRegionIds { get; set; } = [];
    public List<string> Roles { get; set; } = [];
    public List<int> NotificationIds { get; set; } = [];
    public string? TempCode { get; set; }
    public DateTime? TempCodeExpiry { get; set; }
}

public class Product
{
    public int Id { get; set; }
    public string Description { get; set; } = "";
    public string Sku { get; set; } = "";
    public bool Enabled { get; set; }
    /// <summary>The product's slot in event counts (events and adjustments key counts by it).</summary>
    public int Statindex { get; set; }
}

public class Device
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public DeviceType TypeCode { get; set; }
    public int DeviceId { get; set; }
    public bool Enabled { get; set; }
    /// <summary>The code of the customer where the device stands.</summary>
    public string? Location { get; set; }
    public string? Phone { get; set; }
    public string? EnergyId { get; set; }
    public double? GpsLat { get; set; }
    public double? GpsLong { get; set; }
    public int RegionId { get; set; }
    public string? ComputerName { get; set; }
    public string? KeypadMac { get; set; }
    public string? CameraSerialFoyer { get; set; }
    public string? CameraSerialFront { get; set; }
    public string? CameraSerialRear { get; set; }
    public string? CameraSerialClean { get; set; }
    public string? ReaderHostClean { get; set; }
    public string? ReaderHostSoil { get; set; }
    public string? ReaderHostFoyer { get; set; }

    // Seed-only JSON, turned into the *Data texts at load.
    public JsonNode? Status { get; set; }
    public JsonNode? FleetStatus { get; set; }
    public JsonNode? Settings { get; set; }

    /// <summary>PortalStatus JSON (hubs of type Linen and Laundry).</summary>
    [JsonIgnore] public string? StatusData { get; set; }
    /// <summary>Fleet-manager device JSON (the other types).</summary>
    [JsonIgnore] public string? FleetStatusData { get; set; }
    /// <summary>App settings JSON (LinenStation and MultiSoilHamper).</summary>
    [JsonIgnore] public string? SettingsData { get; set; }
}

public class Event
{
    public int Id { get; set; }
    public EventType Type { get; set; }
    public int CustomerId { get; set; }
    public int? PortalId { get; set; }
    public int? UserId { get; set; }
    public bool Enabled { get; set; } = true;
    /// <summary>Quantities keyed by product Statindex.</summary>
    public Dictionary<int, int> Counts { get; set; } = [];

    // Seed-only: days before today and time of day.
    public int DaysAgo { get; set; }
    public string? Time { get; set; }

    [JsonIgnore] public DateTime TimeStamp { get; set; }
    [JsonIgnore] public int RegionId { get; set; }

    /// <summary>
    /// The movement an event type stands for: device reads count as the pickups and returns the
    /// search offers (GoodRead as Pickup, GoodRtnRead as Return), a Soil drop-off as a Return, and
    /// UseInventoryAdjustment as an Inventory count.
    /// </summary>
    public static EventType Kind(EventType type) => type switch
    {
        EventType.GoodRead => EventType.Pickup,
        EventType.GoodRtnRead => EventType.Return,
        EventType.Soil => EventType.Return,
        EventType.UseInventoryAdjustment => EventType.Inventory,
        _ => type,
    };

    [JsonIgnore] public EventType Movement => Kind(Type);
}

public class Notification
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public NotificationType Type { get; set; }
}

public class Role
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public List<string> Permissions { get; set; } = [];
}

public class Permission
{
    public string Name { get; set; } = "";
    public string? Description { get; set; }
}

public class PreBillingSummary
{
    public int Id { get; set; }
    public int CustomerId { get; set; }
    public PreBillingSummaryStatus StatusCode { get; set; }
    public string? InvoiceNumber { get; set; }
    public string? InstanceRef { get; set; }
    public List<Common.Models.PreBillingSummaryLineItem> LineItems { get; set; } = [];

    // Seed-only: days before today.
    public int StartDaysAgo { get; set; }
    public int EndDaysAgo { get; set; }
    public int StatementDaysAgo { get; set; }

    [JsonIgnore] public DateTime StartDate { get; set; }
    [JsonIgnore] public DateTime EndDate { get; set; }
    [JsonIgnore] public DateTime StatementDate { get; set; }
}

public class Workflow
{
    public string DefinitionId { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public int Version { get; set; }
    public List<string> Activities { get; set; } = [];
}

public class WorkflowRun
{
    public string Id { get; set; } = "";
    public string DefinitionId { get; set; } = "";
    public string Name { get; set; } = "";
    public string Status { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? FinishedAt { get; set; }
    public JsonObject Input { get; set; } = [];
}

/// <summary>A customer stock e-mail that was asked for (no mail is sent).</summary>
public class EmailRequest
{
    public int Id { get; set; }
    public int CustomerId { get; set; }
    public DateTime DateEffective { get; set; }
    public string? RequestedBy { get; set; }
    public DateTime RequestedAt { get; set; }
}

/// <summary>A change made to a device through the API, shown in the portal's audit log.</summary>
public class AuditEntry
{
    public int PortalId { get; set; }
    public DateTime TimeStamp { get; set; }
    public int AuditCode { get; set; }
    public int Severity { get; set; }
    public string Description { get; set; } = "";
}
