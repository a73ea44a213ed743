// Stand-in for the Toolbelt.Blazor.HttpClientInterceptor package, which no registry here serves: nothing
// subscribes to interception here, so the client is handed back as it is.
using Microsoft.Extensions.DependencyInjection;

namespace Toolbelt.Blazor.Extensions.DependencyInjection;

public static class HttpClientInterceptorExtensions
{
    public static HttpClient EnableIntercept(this HttpClient httpClient, IServiceProvider services) => httpClient;
}
