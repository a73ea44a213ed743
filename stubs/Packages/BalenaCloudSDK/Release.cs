// Stand-in for the BalenaCloudSDK package, which no registry here serves: a release as the device status
// model refers to it (only the version is read).
namespace BalenaCloudSDK.Model;

public class Release
{
    public string? Version { get; set; }
}
