/*
 * Holds the permission name and issuer that an authorization policy asks for; the constructor
 * throws on null for either, so handlers can read both without null checks.
 */
using System;
using Microsoft.AspNetCore.Authorization;

namespace AdminSite.Auth;

public class HasPermissionRequirement : IAuthorizationRequirement
{
    public string Issuer     { get; }
    public string Permission { get; }

    public HasPermissionRequirement(string permission, string issuer)
    {
        Permission = permission ?? throw new ArgumentNullException(nameof(permission));
        Issuer     = issuer     ?? throw new ArgumentNullException(nameof(issuer));
    }
}
