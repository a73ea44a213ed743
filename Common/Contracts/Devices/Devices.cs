/*
 * Device API contracts: permission scope strings and plain request and response shapes for getting
 * one device, getting its status, listing devices a page at a time and updating one device. The
 * shapes hold no logic, only properties for serialization.
 */
using Common.Core.Models;

namespace Common.Contracts.Devices;

/// <summary>
/// Scope strings take the form action:resource, which the other contract files also use.
/// </summary>
public static class Permissions
{
    public const string ReadDevices = "read:devices";
    public const string WriteDevices = "write:devices";
}

public class GetDeviceRequest
{
    public int Id { get; set; }
}

/// <summary>
/// Full record for one device. Id and DeviceId are separate properties. Each of the four numbered
/// cameras has a snapshot address and a live-feed address.
/// </summary>
public class GetDeviceResponse
{
    public int Id { get; set; }
    public string? Name { get; set; }
    /// <summary>
    /// Typed as the DeviceType enum here. ListDeviceResponse and UpdateDeviceRequest carry the same
    /// code as a plain int.
    /// </summary>
    public DeviceType TypeCode { get; set; }
    /// <summary>JSON text of a <see cref="PortalStatus"/> (PascalCase names).</summary>
    public string? StatusData { get; set; }
    public int DeviceId { get; set; }
    public string? Camera1SnapshotImageUrl { get; set; }
    public string? Camera1LiveFeedUrl { get; set; }
    public string? Camera2SnapshotImageUrl { get; set; }
    public string? Camera2LiveFeedUrl { get; set; }
    public string? Camera3SnapshotImageUrl { get; set; }
    public string? Camera3LiveFeedUrl { get; set; }
    public string? Camera4SnapshotImageUrl { get; set; }
    public string? Camera4LiveFeedUrl { get; set; }
    public string? ComputerName { get; set; }
    public bool Enabled { get; set; }
    public string? Location { get; set; }
    public string? Phone { get; set; }
    public string? EnergyId { get; set; }
    /// <summary>
    /// GpsLat and GpsLong are nullable, so a device can have no recorded position.
    /// </summary>
    public double? GpsLat { get; set; }
    public double? GpsLong { get; set; }
    public int RegionId { get; set; }
    public string? KeypadMac { get; set; }
    public string? CameraSerialFoyer { get; set; }
    public string? CameraSerialFront { get; set; }
    public string? CameraSerialRear { get; set; }
    public string? CameraSerialClean { get; set; }
    public string? ReaderHostClean { get; set; }
    public string? ReaderHostSoil { get; set; }
    public string? ReaderHostFoyer { get; set; }
}

public class GetDeviceStatusRequest
{
    public int Id { get; set; }
}

/// <summary>
/// RegionId is nullable. PageSize and PageNumber are plain ints, so they are 0 when a request omits
/// them.
/// </summary>
public class ListDeviceRequest
{
    public int? RegionId { get; set; }
    public int PageSize { get; set; }
    public int PageNumber { get; set; }
    public string? SearchString { get; set; }
    public string? SortBy { get; set; }
    public bool SortDescending { get; set; }
}

public class ListDeviceResponse
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Location { get; set; }
    /// <summary>A <see cref="DeviceType"/> number.</summary>
    public int TypeCode { get; set; }
}

/// <summary>
/// Holds the editable fields of GetDeviceResponse without the camera addresses or status data.
/// TypeCode is an int here, so a DeviceType value must be cast.
/// </summary>
public class UpdateDeviceRequest
{
    public int Id { get; set; }
    public string? ComputerName { get; set; }
    public int DeviceId { get; set; }
    public bool Enabled { get; set; }
    public string? Name { get; set; }
    public int TypeCode { get; set; }
    public string? Location { get; set; }
    public string? Phone { get; set; }
    public string? EnergyId { get; set; }
    public double? GpsLat { get; set; }
    public double? GpsLong { get; set; }
    public int RegionId { get; set; }
    public string? KeypadMac { get; set; }
    public string? CameraSerialFoyer { get; set; }
    public string? CameraSerialFront { get; set; }
    public string? CameraSerialRear { get; set; }
    public string? CameraSerialClean { get; set; }
    public string? ReaderHostClean { get; set; }
    public string? ReaderHostSoil { get; set; }
    public string? ReaderHostFoyer { get; set; }
}

/// <summary>
/// An update returns only the device's Id.
/// </summary>
public class UpdateDeviceResponse
{
    public int Id { get; set; }
}
