/*
 * Sentinel region id -1 standing for all regions together.
 */
namespace AdminSite.Models;

public enum RegionConstants
{
    All = -1,
}
