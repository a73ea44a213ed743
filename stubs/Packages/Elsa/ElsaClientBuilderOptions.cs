// Stand-in for the Elsa.Api.Client package, which no registry here serves: the client option the app sets.
namespace Elsa.Api.Client.Options;

public class ElsaClientBuilderOptions
{
    /// <summary>The DelegatingHandler type, resolved from the services, that every workflow-server request passes through.</summary>
    public Type? AuthenticationHandler { get; set; }
}
