// Stand-in for the BalenaCloudSDK package, which no registry here serves: a built image and the service it
// was built for.
namespace BalenaCloudSDK.Model;

public class Image
{
    public List<Service>? IsABuildOfService { get; set; }
}
