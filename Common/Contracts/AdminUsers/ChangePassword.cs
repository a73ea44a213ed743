/*
 * Holds the request and response for resetting an admin user's password, keyed by the user's
 * AuthId string rather than the numeric id.
 */
namespace Common.Contracts.AdminUsers.ChangePassword;

public class ResetAdminUserPasswordRequest
{
    /// <summary>The user's AuthId.</summary>
    public string Id { get; set; } = string.Empty;
}

public class ResetAdminUserPasswordResponse
{
    public string Id { get; set; } = string.Empty;
}
