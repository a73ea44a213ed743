/*
 * Defines the role contracts for IRolesApi. Roles use string ids, so the update and
 * assign-permissions calls take string route ids. GetRoleResponse embeds the role's permissions
 * using the ListPermissionsResponse shape.
 */
using Common.Contracts.Auth.Permissions;

namespace Common.Contracts.Auth.Roles;

public static class Permissions
{
    /// <summary>
    /// These are the permission strings for reading and writing roles.
    /// </summary>
    public const string ReadRole = "read:role";
    public const string WriteRole = "write:role";
}

public class AssignPermissionsToRoleRequest
{
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// Sent in the POST body to the role's /permissions route, whose id comes from Id.
    /// </summary>
    public List<string> PermissionValues { get; set; } = new();
}

public class AssignPermissionsToRoleResponse
{
    public string Id { get; set; } = string.Empty;
}

public class CreateRoleRequest
{
    public string? Name { get; set; }
    public string? Description { get; set; }
}

public class CreateRoleResponse
{
    public string Id { get; set; } = string.Empty;
}

public class GetRoleRequest
{
    public string Id { get; set; } = string.Empty;
}

public class GetRoleResponse
{
    public string Id { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? Description { get; set; }
    public List<ListPermissionsResponse>? Permissions { get; set; }
}

/// <summary>
/// Has no properties, so a list call sends no query values.
/// </summary>
public class ListRolesRequest
{
}

public class ListRolesResponse
{
    public string Id { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? Description { get; set; }
}

public class UpdateRoleRequest
{
    public string Id { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? Description { get; set; }
}

public class UpdateRoleResponse
{
    public string Id { get; set; } = string.Empty;
}
