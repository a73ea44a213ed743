namespace Common.Contracts.Devices.UpdateSettings;

public class UpdateDeviceSettingsRequest
{
    public int Id { get; set; }
    /// <summary>The device type's settings object as JSON text (PascalCase names).</summary>
    public string JsonData { get; set; } = string.Empty;
}

public class UpdateDeviceSettingsResponse
{
    public int Id { get; set; }
}
