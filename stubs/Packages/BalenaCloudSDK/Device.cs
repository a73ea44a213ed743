// Stand-in for the BalenaCloudSDK package, which no registry here serves: the device status model that
// the LinenHub API returns for GET /api/devices/{id}/status and DeviceGeneral shows (only the members read).
namespace BalenaCloudSDK.Model;

public class Device
{
    public string? Uuid { get; set; }
    public string? ApiHeartbeatState { get; set; }
    public string? OsVariant { get; set; }
    public string? SupervisorVersion { get; set; }
    public string? IpAddress { get; set; }
    public string? PublicAddress { get; set; }
    public string? MacAddress { get; set; }
    public string? Note { get; set; }
    public bool? IsActive { get; set; }
    public int? CpuUsage { get; set; }
    public int? CpuTemp { get; set; }
    public long? MemoryUsage { get; set; }
    public long? MemoryTotal { get; set; }
    public long? StorageUsage { get; set; }
    public long? StorageTotal { get; set; }
    public DateTime? LastConnectivityEvent { get; set; }
    public List<Release>? ShouldBeRunningRelease { get; set; }
    public List<Release>? IsRunningRelease { get; set; }
    public List<Application>? Fleet { get; set; }
    public List<ImageInstalled>? ImagesInstalled { get; set; }
}
