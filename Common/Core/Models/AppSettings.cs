/*
 * Settings shapes for two device kinds. LinenStationAppSettings nests device settings: auth ids,
 * an MQTT wait time, Moxa input and output numbers, the Impinj reader connection and RFID antenna
 * setup. MultiSoilAppSettings adds logging levels and Loki log shipping next to its own device
 * settings.
 */
namespace Common.Core.Models.AppSettings;

public class LinenStationAppSettings
{
    /// <summary>
    /// Only this outer group is nullable. Each group inside LinenStationDeviceSettings starts as a
    /// new empty object.
    /// </summary>
    public LinenStationDeviceSettings? AppSettings { get; set; }
}

public class LinenStationDeviceSettings
{
    public string? DeviceName { get; set; }
    public string? TimeZone { get; set; }
    public string? DeviceType { get; set; }
    public LinenHubAuthSettings LinenHubAuthSettings { get; set; } = new();
    public MqttSettings MqttSettings { get; set; } = new();
    public MoxaSettings MoxaSettings { get; set; } = new();
    public ImpinjServiceOptions ImpinjServiceOptions { get; set; } = new();
    public RfidSettings RfidSettings { get; set; } = new();
}

public class LinenHubAuthSettings
{
    public int RegionId { get; set; }
    public int KioskId { get; set; }
    public int PortalId { get; set; }
}

public class MqttSettings
{
    public int ProductLookupWaitTimeSeconds { get; set; }
}

/// <summary>
/// All the input and output numbers are ints, so any that are not set are 0.
/// </summary>
public class MoxaSettings
{
    public int DoorTimeout { get; set; }
    public int FanOutput { get; set; }
    public int FrontButtonInput { get; set; }
    public int FrontDoorOutput { get; set; }
    public int FrontDoorFlushSwitchInput { get; set; }
    public int FrontDoorOpenSwitchInput { get; set; }
    public int FrontRadarInput { get; set; }
    public int RearButtonInput { get; set; }
    public int RearDoorFlushSwitchInput { get; set; }
    public int RearDoorOpenSwitchInput { get; set; }
    public int RearRadarInput { get; set; }
    public int RearDoorOutput { get; set; }
    public int GreenLedOutput { get; set; }
    public int RedLedOutput { get; set; }
    public int WhiteLedOutput { get; set; }
    public string? MoxaIp { get; set; }
}

public class ImpinjServiceOptions
{
    public string? Address { get; set; }
    public string? Name { get; set; }
    public int RetryDelay { get; set; }
}

/// <summary>
/// SearchMode is a string while RfMode and Session are ints. Antennas starts as an empty list.
/// </summary>
public class RfidSettings
{
    public int RfMode { get; set; }
    public string? SearchMode { get; set; }
    public int Session { get; set; }
    public int TagPopulationEstimate { get; set; }
    public List<AntennaSettings> Antennas { get; set; } = new();
}

/// <summary>
/// Two boolean flags sit beside explicit dBm values for transmit power and receive sensitivity.
/// </summary>
public class AntennaSettings
{
    public bool IsEnabled { get; set; }
    public bool MaxRxSensitivity { get; set; }
    public bool MaxTxPower { get; set; }
    public int PortNumber { get; set; }
    public string? PortName { get; set; }
    public double TxPowerInDbm { get; set; }
    public double RxSensitivityInDbm { get; set; }
}

/// <summary>
/// Logging always starts as an object, while Loki and AppSettings are nullable.
/// </summary>
public class MultiSoilAppSettings
{
    public LoggingSettings Logging { get; set; } = new();
    public LokiSettings? Loki { get; set; }
    public MultiSoilDeviceSettings? AppSettings { get; set; }
}

public class LoggingSettings
{
    public LogLevelSettings? LogLevel { get; set; }
}

public class LogLevelSettings
{
    public string? Default { get; set; }
    public string? Microsoft { get; set; }
    public string? MicrosoftHostingLifetime { get; set; }
}

public class LokiSettings
{
    public LogLevelSettings LogLevel { get; set; } = new();
    public string? Client { get; set; }
    public LokiGrpcSettings Grpc { get; set; } = new();
    public LokiStaticLabels StaticLabels { get; set; } = new();
}

public class LokiGrpcSettings
{
    public string? Address { get; set; }
}

public class LokiStaticLabels
{
    public string? JobName { get; set; }
}

/// <summary>
/// This class uses RegionOid, whereas LinenHubAuthSettings uses RegionId. Both device kinds carry a
/// PortalId.
/// </summary>
public class MultiSoilDeviceSettings
{
    public int EventEpcCount { get; set; }
    public string? ComputerName { get; set; }
    public int RegionOid { get; set; }
    public string? ReaderMode { get; set; }
    public int UpdateFrequencyMinutes { get; set; }
    public string? MqttServer { get; set; }
    public int PortalId { get; set; }
}
