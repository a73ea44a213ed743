using Common.Core.Models.AppSettings;

namespace Common.Contracts.Devices.GetSettings;

public class GetDeviceSettingsRequest
{
    public int Id { get; set; }
}

/// <summary>A device's settings; only the part for the device's type is set.</summary>
public class EnvVariable
{
    public LinenStationAppSettings? LinenStationAppSettings { get; set; }
    public MultiSoilAppSettings? MultiSoilAppSettings { get; set; }
}
