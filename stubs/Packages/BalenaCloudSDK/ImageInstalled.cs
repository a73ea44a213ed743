// Stand-in for the BalenaCloudSDK package, which no registry here serves: an image installed on a device.
namespace BalenaCloudSDK.Model;

public class ImageInstalled
{
    public string? Status { get; set; }
    public List<Image>? Images { get; set; }
    public List<Release>? IsProvidedByRelease { get; set; }
}
