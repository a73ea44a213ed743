// Stand-in for the Elsa Studio Shell package, which no registry here serves: there is no shell here (the
// app's own pages host the workflow components), so only the options are kept.
using Elsa.Studio.Shell.Options;
using Microsoft.Extensions.DependencyInjection;

namespace Elsa.Studio.Shell.Extensions;

public static class ShellExtensions
{
    public static IServiceCollection AddShell(this IServiceCollection services, Action<ShellOptions>? configure = null)
    {
        if (configure is not null)
        {
            services.Configure(configure);
        }

        return services;
    }
}
