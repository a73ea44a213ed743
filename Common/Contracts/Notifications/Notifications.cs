/*
 * Notification API contracts: read and write scopes, plus create, delete, get, list and update
 * pairs. Every write response returns only the Id of the affected notification.
 */
using Common.Core.Models;

namespace Common.Contracts.Notifications;

public static class Permissions
{
    public const string ReadNotifications = "read:notifications";
    public const string WriteNotifications = "write:notifications";
}

public class CreateNotificationRequest
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public NotificationType Type { get; set; }
}

public class CreateNotificationResponse
{
    public int Id { get; set; }
}

public class DeleteNotificationRequest
{
    public int Id { get; set; }
}

public class DeleteNotificationResponse
{
    public int Id { get; set; }
}

public class GetNotificationRequest
{
    public int Id { get; set; }
}

public class GetNotificationResponse
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public NotificationType Type { get; set; }
}

/// <summary>
/// Holds only a search string. Unlike the device and product lists, it has no paging or sort
/// fields.
/// </summary>
public class ListNotificationRequest
{
    public string? SearchString { get; set; }
}

/// <summary>
/// Has the same fields as GetNotificationResponse. GetProfileResponse reuses this type for the
/// notifications a user holds.
/// </summary>
public class ListNotificationResponse
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public NotificationType Type { get; set; }
}

public class UpdateNotificationRequest
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public NotificationType Type { get; set; }
}

public class UpdateNotificationResponse
{
    public int Id { get; set; }
}
