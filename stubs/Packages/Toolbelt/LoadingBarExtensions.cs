// Stand-in for the Toolbelt.Blazor.LoadingBar package, which no registry here serves: no loading bar is
// shown, so both calls leave the app as it is.
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Toolbelt.Blazor.Extensions.DependencyInjection;

public static class LoadingBarExtensions
{
    public static IServiceCollection AddLoadingBarService(this IServiceCollection services) => services;

    public static WebAssemblyHostBuilder UseLoadingBar(this WebAssemblyHostBuilder builder) => builder;
}
