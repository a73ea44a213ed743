// Stand-in for the Elsa Studio package, which no registry here serves: registers the HTTP client that the
// workflow components use to read the workflow server, with the app's authentication handler on it.
using Elsa.Api.Client.Options;
using Elsa.Studio.Backend;
using Microsoft.Extensions.DependencyInjection;

namespace Elsa.Studio.Extensions;

public static class RemoteBackendExtensions
{
    public static IServiceCollection AddRemoteBackend(
        this IServiceCollection services,
        Action<ElsaClientBuilderOptions> configureElsaClient,
        Action<BackendOptions>? configureBackendOptions = default)
    {
        var clientOptions = new ElsaClientBuilderOptions();
        configureElsaClient(clientOptions);
        var backendOptions = new BackendOptions();
        configureBackendOptions?.Invoke(backendOptions);

        // The components use relative paths such as "workflow-definitions", which only append to a base
        // address that ends with a slash.
        var url = backendOptions.Url.ToString();
        var baseAddress = new Uri(url.EndsWith('/') ? url : url + "/");

        var clientBuilder = services.AddHttpClient(ElsaBackendClient.HttpClientName, client => client.BaseAddress = baseAddress);
        if (clientOptions.AuthenticationHandler is { } handlerType)
        {
            clientBuilder.AddHttpMessageHandler(sp => (DelegatingHandler)sp.GetRequiredService(handlerType));
        }

        services.AddScoped<ElsaBackendClient>();
        return services;
    }
}
