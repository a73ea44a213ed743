/*
 * Holds the request and response for resetting a customer user's password, which name the user by
 * AuthId rather than the numeric id.
 */
namespace Common.Contracts.CustomerUsers.ResetPassword;

public class ResetPasswordRequest
{
    /// <summary>The user's AuthId.</summary>
    public string Id { get; set; } = string.Empty;
}

public class ResetPasswordResponse
{
    public string Id { get; set; } = string.Empty;
}
