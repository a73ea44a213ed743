/*
 * Profile update shape: contact fields plus the chosen notification ids. The response returns only
 * the e-mail.
 */
namespace Common.Contracts.Profile.Update;

public class UpdateProfileRequest
{
    public string? Email { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Mobile { get; set; }
    public List<int> NotificationIds { get; set; } = new();
}

public class UpdateProfileResponse
{
    public string? Email { get; set; }
}
