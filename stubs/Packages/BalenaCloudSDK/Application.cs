// Stand-in for the BalenaCloudSDK package, which no registry here serves: the fleet a device belongs to.
namespace BalenaCloudSDK.Model;

public class Application
{
    public string? Slug { get; set; }
    public List<Release> RunningRelease { get; set; } = [];
}
