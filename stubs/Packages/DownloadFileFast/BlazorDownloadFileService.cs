// Stand-in for the Blazor.DownloadFileFast package, which no registry here serves: hands the bytes to
// wwwroot/downloadFile.js, which saves them through a Blob and an <a download> link.
using Blazor.DownloadFileFast.Interfaces;
using Microsoft.JSInterop;

namespace Blazor.DownloadFileFast.Services;

internal sealed class BlazorDownloadFileService(IJSRuntime jsRuntime) : IBlazorDownloadFileService, IAsyncDisposable
{
    private const string ModulePath = "./_content/Packages/downloadFile.js";
    private const string DefaultContentType = "application/octet-stream";

    private IJSObjectReference? _module;

    public ValueTask<bool> DownloadFileAsync(string fileName, byte[] bytes) =>
        DownloadFileAsync(fileName, bytes, DefaultContentType);

    public async ValueTask<bool> DownloadFileAsync(string fileName, byte[] bytes, string contentType)
    {
        _module ??= await jsRuntime.InvokeAsync<IJSObjectReference>("import", ModulePath);
        return await _module.InvokeAsync<bool>("downloadFile", fileName, bytes, contentType);
    }

    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
        {
            await _module.DisposeAsync();
        }
    }
}
