// Stand-in for the BalenaCloudSDK package, which no registry here serves: a fleet service (only its name is read).
namespace BalenaCloudSDK.Model;

public class Service
{
    public string? ServiceName { get; set; }
}
