// Stand-in for the Blazor.DownloadFileFast package, which no registry here serves: registers the download service.
using Blazor.DownloadFileFast.Interfaces;
using Blazor.DownloadFileFast.Services;

namespace Microsoft.Extensions.DependencyInjection;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddBlazorDownloadFile(this IServiceCollection services, ServiceLifetime lifetime = ServiceLifetime.Scoped)
    {
        services.Add(new ServiceDescriptor(typeof(IBlazorDownloadFileService), typeof(BlazorDownloadFileService), lifetime));
        return services;
    }
}
