/*
 * Defines the admin user contracts used by IAdminUsersApi: create, get, list, update and delete
 * payloads, plus a write permission scope and a mobile check. Create and update send region ids as
 * ints, while Get returns AllowedRegionIds as strings along with the user's notifications. Update
 * takes NotificationIds, while Get returns full notification rows.
 */
using Common.Contracts.Notifications;

namespace Common.Contracts.AdminUsers;

public static class Permissions
{
    /// <summary>
    /// The permission string for writing admin users, as a constant so callers share one spelling.
    /// </summary>
    public const string WriteAdminUsers = "write:adminusers";
}

public static class Validator
{
    /// <summary>
    /// Passes straight to MobileNumber.Validate. It is identical to the CustomerUsers Validator.
    /// </summary>
    public static string ValidateMobile(string? mobile) => MobileNumber.Validate(mobile);
}

public class CreateAdminUserRequest
{
    public string? FirstName { get; set; }
    public string? Surname { get; set; }
    public string? Mobile { get; set; }
    public bool? AccessLH { get; set; }
    public bool? AccessWeb { get; set; }
    public string? Email { get; set; }
    public string? AccessCode { get; set; }
    public bool Enabled { get; set; }
    public int CustomerId { get; set; }
    public List<int> AllowedRegionIds { get; set; } = new();
    public List<string> Roles { get; set; } = new();
}

public class CreateAdminUserResponse
{
    public int Id { get; set; }
}

public class DeleteAdminUserRequest
{
    public int Id { get; set; }
}

public class DeleteAdminUserResponse
{
    public int Id { get; set; }
}

public class GetAdminUserRequest
{
    public int Id { get; set; }
}

public class GetAdminUserResponse
{
    public int Id { get; set; }
    public string? FirstName { get; set; }
    public string? Surname { get; set; }
    public string? Mobile { get; set; }
    public string? Email { get; set; }
    public string? AccessCode { get; set; }
    public bool? AccessLH { get; set; }
    public bool? AccessWeb { get; set; }
    public bool? Enabled { get; set; }
    public string? AuthId { get; set; }
    public string? Discriminator { get; set; }
    public int? CustomerId { get; set; }
    public string? CustomerName { get; set; }
    /// <summary>
    /// Region ids come back as strings here, so they must be parsed before reuse in
    /// UpdateAdminUserRequest.AllowedRegionIds, which holds ints.
    /// </summary>
    public List<string>? AllowedRegionIds { get; set; }
    public List<string>? Roles { get; set; }
    public List<ListNotificationResponse> Notifications { get; set; } = new();
}

public class ListAdminUserRequest
{
    public bool? Enabled { get; set; }
    public bool? AccessLH { get; set; }
    public bool? AccessWeb { get; set; }
    /// <summary>
    /// Always sent as query values, even when left at 0.
    /// </summary>
    public int PageSize { get; set; }
    public int PageNumber { get; set; }
    public bool? IsStaff { get; set; }
    public int? RegionId { get; set; }
    public string? SearchString { get; set; }
    public string? Discriminator { get; set; }
    public int? ExcludeId { get; set; }
}

public class ListAdminUserResponse
{
    public int Id { get; set; }
    public string? FirstName { get; set; }
    public string? Surname { get; set; }
    public string? Email { get; set; }
    public bool? AccessLH { get; set; }
    public bool? AccessWeb { get; set; }
    public string? CustomerName { get; set; }
}

public class UpdateAdminUserRequest
{
    public int Id { get; set; }
    public string? FirstName { get; set; }
    public string? Surname { get; set; }
    public string? Email { get; set; }
    public string? Mobile { get; set; }
    public string? AccessCode { get; set; }
    public bool? Enabled { get; set; }
    /// <summary>
    /// Unlike Enabled, these two flags are not nullable, so an update always sends them and an
    /// unset flag goes as false.
    /// </summary>
    public bool AccessLH { get; set; }
    public bool AccessWeb { get; set; }
    public List<int> AllowedRegionIds { get; set; } = new();
    public List<string> Roles { get; set; } = new();
    /// <summary>
    /// Replaces the notification list by id, while GetAdminUserResponse returns full notification
    /// rows.
    /// </summary>
    public List<int> NotificationIds { get; set; } = new();
}

public class UpdateAdminUserResponse
{
    public int Id { get; set; }
}
