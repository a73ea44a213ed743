/*
 * Profile read shape: the user's name and contact fields plus their notifications, reusing the
 * notification list entry.
 */
using Common.Contracts.Notifications;

namespace Common.Contracts.Profile.Get;

public class GetProfileResponse
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? Mobile { get; set; }
    public List<ListNotificationResponse> Notifications { get; set; } = new();
}
