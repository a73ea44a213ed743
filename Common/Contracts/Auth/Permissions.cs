/*
 * Describes one permission as listed by the API: its name and an optional description.
 */
namespace Common.Contracts.Auth.Permissions;

public class ListPermissionsResponse
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
}
