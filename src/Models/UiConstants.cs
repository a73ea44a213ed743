/*
 * Shared CSS values: a viewport-relative height and breadcrumb padding classes.
 */
namespace AdminSite.Models;

public static class UiConstants
{
    public const string HeightCalc = "calc(100vh - 23rem)";
    public const string BreadCrumbStyle = "pt-0 pb-2";
}
