// Stand-in for the Blazor.DownloadFileFast package, which no registry here serves: saves bytes as a file
// in the browser.
namespace Blazor.DownloadFileFast.Interfaces;

public interface IBlazorDownloadFileService
{
    ValueTask<bool> DownloadFileAsync(string fileName, byte[] bytes);

    ValueTask<bool> DownloadFileAsync(string fileName, byte[] bytes, string contentType);
}
