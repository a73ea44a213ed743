// Stand-in for the Elsa Studio Workflows Designer package, which no registry here serves: there is no
// graphical designer here, so no custom elements are registered.
using Microsoft.AspNetCore.Components.Web;

namespace Elsa.Studio.Workflows.Designer.Extensions;

public static class DesignerExtensions
{
    public static IJSComponentConfiguration RegisterCustomElsaStudioElements(this IJSComponentConfiguration configuration, Type? activityComponentType = null) =>
        configuration;
}
