// Stand-in for the Blazor.DownloadFileFast package, which no registry here serves: registers the download service.
using Blazor.DownloadFileFast.Interfaces;
using Blazor.DownloadFileFast.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Blazor.DownloadFileFast.Extensions;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddBlazorDownloadFile(this IServiceCollection services, ServiceLifetime lifetime = ServiceLifetime.Scoped)
    {
        services.Add(new ServiceDescriptor(typeof(IBlazorDownloadFileService), typeof(BlazorDownloadFileService), lifetime));
        return services;
    }
}
