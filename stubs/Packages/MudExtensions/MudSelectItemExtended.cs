// Stand-in for the CodeBeam.MudBlazor.Extensions package, which no registry here serves: an item of
// MudSelectExtended, which is MudBlazor's select item as it is.
using MudBlazor;

namespace MudExtensions;

public class MudSelectItemExtended<T> : MudSelectItem<T>
{
}
