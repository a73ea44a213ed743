// Stand-in for the CodeBeam.MudBlazor.Extensions package, which no registry here serves: how a select shows
// its selected values.
namespace MudExtensions.Enums;

public enum ValuePresenter
{
    None,
    Text,
    Chip,
    ItemContent
}
