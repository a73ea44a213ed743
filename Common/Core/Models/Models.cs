namespace Common.Core.Models;

public class PagedResponse<T>
{
    public List<T>? Data { get; set; }
    public int TotalCount { get; set; }
}

public enum EventType
{
    Adjustment = 1,
    Soil = 2,
    Shipping = 3,
    Inventory = 4,
    Pickup = 5,
    Return = 6,
    UseInventoryAdjustment = 7,
    GoodRead = 8,
    GoodRtnRead = 9,
}

/// <summary>
/// Numbers agree with the device list: 1 mobile linen hub, 2 fixed linen hub, 3 MultiSoil,
/// 4 linen station (vault), 5 linen desk.
/// </summary>
public enum DeviceType
{
    Linen = 1,
    Laundry = 2,
    MultiSoilHamper = 3,
    LinenStation = 4,
    // The hub types under the names that the status and settings views use: the full hub has four
    // cameras, the compact one two.
    LinenHub = Linen,
    LinenHubCompact = Laundry,
    Lite = 7,
    Compact = Laundry,
}

public enum NotificationType
{
    Admin = 1,
    Customer = 2,
}

public enum PreBillingSummaryStatus
{
    Pending = 1,
    Approved = 2,
    Void = 3,
}

/// <summary>
/// A portal's status as stored in GetDeviceResponse.StatusData (JSON read with default options,
/// so PascalCase names).
/// </summary>
public class PortalStatus
{
    public List<CameraStatus> CameraStatus { get; set; } = new();
    public KioskStatus? KioskStatus { get; set; }
    public List<DoorStatus>? DoorStatus { get; set; }
    public List<KeypadStatus>? KeypadStatus { get; set; }
    public List<ReaderStatus>? ReaderStatus { get; set; }
    public GeneralStatus? GeneralStatus { get; set; }
}

public class GeneralStatus
{
    /// <summary>0 error, 1 info, 2 success.</summary>
    public int PortalStateCode { get; set; }
    public string? Name { get; set; }
    public string? PortalState { get; set; }
    public string? StatusDateCaption { get; set; }
    public string? StatusTimeCaption { get; set; }
}

public class CameraStatus
{
    public bool IsStatusReady { get; set; }
    public string? Name { get; set; }
    public string? StatusTimeCaption { get; set; }
}

public class DoorStatus
{
    public bool Connected { get; set; }
    public bool IsStatusReady { get; set; }
    public bool OpenState { get; set; }
    public string? StatusTimeCaption { get; set; }
}

public class KeypadStatus
{
    public bool Connected { get; set; }
    public bool IsStatusReady { get; set; }
    public string? StatusTimeCaption { get; set; }
}

public class KioskStatus
{
    public bool IsStatusReady { get; set; }
    public int ItemCount { get; set; }
    public string? CustomerName { get; set; }
    public string? PortalState { get; set; }
    public string? StatusTimeCaption { get; set; }
}

public class ReaderStatus
{
    public bool IsStatusReady { get; set; }
    public int RespCode { get; set; }
    public ImpinjStatus Impinj { get; set; } = new();
    public string? StatusTimeCaption { get; set; }
}

public class ImpinjStatus
{
    public string? Status { get; set; }
}
