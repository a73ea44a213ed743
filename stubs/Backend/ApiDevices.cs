// Stand-in for the LinenHub API's devices: list, detail, the fleet manager's status, the device app
// settings, and updates (each change is written to the portal's audit log with the caller's name).
using System.Text.Json;
using Common.Contracts.Devices;
using Common.Contracts.Devices.GetSettings;
using Common.Contracts.Devices.UpdateSettings;
using Common.Core.Models;
using Common.Core.Models.AppSettings;

namespace Backend;

public static class ApiDevices
{
    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("/devices", (HttpContext c, Store s) => Http.Run(s, () => List(s, Http.Query<ListDeviceRequest>(c), c)));
        api.MapGet("/devices/{id}", (HttpContext c, Store s) => Http.Run(s, () => Get(s, Http.Query<GetDeviceRequest>(c))));
        api.MapGet("/devices/{id}/status", (HttpContext c, Store s) => Http.Run(s, () => GetStatus(s, Http.Query<GetDeviceStatusRequest>(c))));
        api.MapGet("/devices/{id}/settings", (HttpContext c, Store s) => Http.Run(s, () => GetSettings(s, Http.Query<GetDeviceSettingsRequest>(c))));
        api.MapPut("/devices/{id}", (HttpContext c, UpdateDeviceRequest r, Store s) => Http.Run(s, () => Update(s, Http.Route(r, c), c)));
        api.MapPut("/devices/{id}/settings", (HttpContext c, UpdateDeviceSettingsRequest r, Store s) => Http.Run(s, () => UpdateSettings(s, Http.Route(r, c), c)));
    }

    public static Device Device(Store s, int id) => s.Devices.FirstOrDefault(x => x.Id == id) ?? throw ApiError.NotFound("Device", id);

    static PagedResponse<ListDeviceResponse> List(Store s, ListDeviceRequest r, HttpContext context)
    {
        var inRegion = Http.InRegion(context, s, r.RegionId);
        var search = r.SearchString?.Trim();
        return Http.Page(s.Devices
            .Where(d => inRegion(d.RegionId)
                && (string.IsNullOrEmpty(search) || Http.Contains(d.Name, search) || Http.Contains(d.Location, search) || Http.Contains(d.ComputerName, search)))
            .Select(d => new ListDeviceResponse { Id = d.Id, Name = d.Name, Location = d.Location, TypeCode = (int)d.TypeCode }),
            r.SortBy, r.SortDescending, d => d.Id, r.PageNumber, r.PageSize);
    }

    static GetDeviceResponse Get(Store s, GetDeviceRequest r)
    {
        var d = Device(s, r.Id);
        return new GetDeviceResponse
        {
            Id = d.Id,
            Name = d.Name,
            TypeCode = d.TypeCode,
            StatusData = d.StatusData,
            DeviceId = d.DeviceId,
            ComputerName = d.ComputerName,
            Enabled = d.Enabled,
            Location = d.Location,
            Phone = d.Phone,
            EnergyId = d.EnergyId,
            GpsLat = d.GpsLat,
            GpsLong = d.GpsLong,
            RegionId = d.RegionId,
            KeypadMac = d.KeypadMac,
            CameraSerialFoyer = d.CameraSerialFoyer,
            CameraSerialFront = d.CameraSerialFront,
            CameraSerialRear = d.CameraSerialRear,
            CameraSerialClean = d.CameraSerialClean,
            ReaderHostClean = d.ReaderHostClean,
            ReaderHostSoil = d.ReaderHostSoil,
            ReaderHostFoyer = d.ReaderHostFoyer,
        };
    }

    static BalenaCloudSDK.Model.Device GetStatus(Store s, GetDeviceStatusRequest r)
    {
        var d = Device(s, r.Id);
        return d.FleetStatusData is null
            ? throw new ApiError(404, "Not Found", ("Id", $"Device {d.Id} is not managed by the fleet manager"))
            : JsonSerializer.Deserialize<BalenaCloudSDK.Model.Device>(d.FleetStatusData)!;
    }

    static EnvVariable GetSettings(Store s, GetDeviceSettingsRequest r)
    {
        var d = Device(s, r.Id);
        return new EnvVariable
        {
            LinenStationAppSettings = d.TypeCode == DeviceType.LinenStation && d.SettingsData is not null ? JsonSerializer.Deserialize<LinenStationAppSettings>(d.SettingsData) : null,
            MultiSoilAppSettings = d.TypeCode == DeviceType.MultiSoilHamper && d.SettingsData is not null ? JsonSerializer.Deserialize<MultiSoilAppSettings>(d.SettingsData) : null,
        };
    }

    static void Audit(Store s, Device d, HttpContext context, string change) => s.AuditEntries.Add(new AuditEntry
    {
        PortalId = d.Id,
        TimeStamp = Http.Now,
        AuditCode = 7,
        Severity = 2,
        Description = $"{change} by {Auth.Caller(context, s)?.Email ?? "an unknown user"}",
    });

    static UpdateDeviceResponse Update(Store s, UpdateDeviceRequest r, HttpContext context)
    {
        var d = Device(s, r.Id);
        Http.Check(
            (string.IsNullOrWhiteSpace(r.Name), "Name", "Name is required"),
            (r.TypeCode != (int)d.TypeCode, "TypeCode", "The device type cannot be changed"),
            (s.Regions.All(x => x.Id != r.RegionId), "RegionId", $"Region {r.RegionId} does not exist"),
            (r.GpsLat is < -90 or > 90, "GpsLat", "Latitude must be between -90 and 90"),
            (r.GpsLong is < -180 or > 180, "GpsLong", "Longitude must be between -180 and 180"));
        d.Name = r.Name!.Trim();
        d.ComputerName = r.ComputerName;
        d.DeviceId = r.DeviceId;
        d.Enabled = r.Enabled;
        d.Location = r.Location;
        d.Phone = r.Phone;
        d.EnergyId = r.EnergyId;
        d.GpsLat = r.GpsLat;
        d.GpsLong = r.GpsLong;
        d.RegionId = r.RegionId;
        d.KeypadMac = r.KeypadMac;
        d.CameraSerialFoyer = r.CameraSerialFoyer;
        d.CameraSerialFront = r.CameraSerialFront;
        d.CameraSerialRear = r.CameraSerialRear;
        d.CameraSerialClean = r.CameraSerialClean;
        d.ReaderHostClean = r.ReaderHostClean;
        d.ReaderHostSoil = r.ReaderHostSoil;
        d.ReaderHostFoyer = r.ReaderHostFoyer;
        Audit(s, d, context, "Device details updated");
        return new UpdateDeviceResponse { Id = d.Id };
    }

    /// <summary>Keeps the JSON as the settings type of the device reads it back (PascalCase text).</summary>
    static UpdateDeviceSettingsResponse UpdateSettings(Store s, UpdateDeviceSettingsRequest r, HttpContext context)
    {
        var d = Device(s, r.Id);
        object? settings = d.TypeCode switch
        {
            DeviceType.LinenStation => Parse<LinenStationAppSettings>(r.JsonData) is { AppSettings: not null } linenStation ? linenStation : null,
            DeviceType.MultiSoilHamper => Parse<MultiSoilAppSettings>(r.JsonData) is { AppSettings: not null } multiSoil ? multiSoil : null,
            _ => throw ApiError.Invalid(("Id", $"Device {d.Id} has no app settings")),
        };
        Http.Check((settings is null, "JsonData", "The settings have no AppSettings section"));
        d.SettingsData = JsonSerializer.Serialize(settings);
        Audit(s, d, context, "Device settings updated");
        return new UpdateDeviceSettingsResponse { Id = d.Id };
    }

    static T? Parse<T>(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json, Store.SeedJson);
        }
        catch (JsonException e)
        {
            throw ApiError.Invalid(("JsonData", $"The settings are not valid JSON: {e.Message}"));
        }
    }
}
