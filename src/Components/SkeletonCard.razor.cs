using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace AdminSite.Components;

[Authorize]
public partial class SkeletonCard : ComponentBase
{
}
