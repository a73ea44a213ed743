using Common.Core.Models;

namespace Common.Extensions;

public static class GeneralStatusExtensions
{
    /// <summary>
    /// True when a status is present and its state code is not 0 (error).
    /// </summary>
    public static bool IsOkay(this GeneralStatus? status)
    {
        return status is not null && status.PortalStateCode != 0;
    }
}
