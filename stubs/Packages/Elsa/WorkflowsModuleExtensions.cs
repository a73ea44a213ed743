// Stand-in for the Elsa Studio Workflows package, which no registry here serves: the workflow components
// need only the client that AddRemoteBackend registers, so nothing more is registered.
using Microsoft.Extensions.DependencyInjection;

namespace Elsa.Studio.Workflows.Extensions;

public static class WorkflowsModuleExtensions
{
    public static IServiceCollection AddWorkflowsModule(this IServiceCollection services) => services;
}
