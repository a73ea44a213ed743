/*
 * Holds a multi-select dropdown of roles and two comparers that treat roles or regions as equal
 * when their Id values match. The component keeps the chosen roles in the select's own value and
 * reports each change to the parent through SelectedRolesChanged, which enables two-way binding.
 */
using Common.Contracts.Auth.Roles;
using Common.Contracts.Regions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace AdminSite.Features.AdminUser.Components;

public class RegionComparer : IEqualityComparer<ListRegionResponse>
{
    /// <summary>
    /// Two nulls count as equal and a single null as unequal; otherwise only Id is compared, so two
    /// different instances with the same Id are equal.
    /// </summary>
    public bool Equals(ListRegionResponse? x, ListRegionResponse? y)
    {
        if (x == null && y == null) return true;
        if (x == null || y == null) return false;
        return x.Id == y.Id;
    }

    /// <summary>
    /// A null object hashes to 0, and equal Ids give equal hashes, which matches Equals.
    /// </summary>
    public int GetHashCode(ListRegionResponse obj) => obj?.Id.GetHashCode() ?? 0;
}

[Authorize]
public partial class AllowedRolesSelect : MudSelect<IEnumerable<ListRolesResponse>>
{
    /// <summary>
    ///     Синхронизированные выбранные роли
    /// </summary>
    [Parameter]
    public IEnumerable<ListRolesResponse> SelectedRoles
    {
        get => _value;
        set
        {
            // This uses object.Equals, so reassigning the same collection does not raise
            // SelectedRolesChanged again when the parent pushes the value back.
            if (Equals(_value, value)) return;
            _value = value;
            // The returned task is not awaited, so the setter returns before the parent's handler
            // finishes.
            SelectedRolesChanged.InvokeAsync(value);
        }
    }
    [Parameter]
    public EventCallback<IEnumerable<ListRolesResponse>> SelectedRolesChanged { get; set; }

    /// <summary>
    ///     Roles to show
    /// </summary>
    [Parameter]
    public List<ListRolesResponse> AllRoles { get; set; } = new();

    private RoleComparer _roleComparer = new();
}

/// <summary>
/// Same Id-based equality as RegionComparer; ReferenceEquals also covers the case where both are
/// null.
/// </summary>
public class RoleComparer : IEqualityComparer<ListRolesResponse>
{
    public bool Equals(ListRolesResponse x, ListRolesResponse y)
    {
        if (Object.ReferenceEquals(x, y)) return true;

        if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            return false;

        return x.Id == y.Id;
    }

    public int GetHashCode(ListRolesResponse obj)
    {
        if (Object.ReferenceEquals(obj, null)) return 0;

        return obj.Id.GetHashCode();
    }
}
