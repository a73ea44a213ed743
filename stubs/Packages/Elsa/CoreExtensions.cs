// Stand-in for the Elsa Studio Core (Blazor WebAssembly) package, which no registry here serves: the
// workflow components need no core services, so nothing is registered.
using Microsoft.Extensions.DependencyInjection;

namespace Elsa.Studio.Core.BlazorWasm.Extensions;

public static class CoreExtensions
{
    public static IServiceCollection AddCore(this IServiceCollection services) => services;
}
