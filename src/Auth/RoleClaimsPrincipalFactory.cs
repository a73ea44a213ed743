using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication.Internal;

namespace AdminSite.Auth;

/// <summary>
/// The sign-in service sends a user's roles as one JSON array claim; the base factory keeps that
/// array as a single claim, so it is split into one role claim per role for [Authorize(Roles)].
/// </summary>
public class RoleClaimsPrincipalFactory(IAccessTokenProviderAccessor accessor)
    : AccountClaimsPrincipalFactory<RemoteUserAccount>(accessor)
{
    public override async ValueTask<ClaimsPrincipal> CreateUserAsync(RemoteUserAccount account, RemoteAuthenticationUserOptions options)
    {
        var user = await base.CreateUserAsync(account, options);
        if (user.Identity is ClaimsIdentity identity && identity.FindFirst(identity.RoleClaimType) is { Value: ['[', ..] } roles)
        {
            identity.RemoveClaim(roles);
            foreach (var role in JsonSerializer.Deserialize<string[]>(roles.Value) ?? [])
            {
                identity.AddClaim(new Claim(identity.RoleClaimType, role));
            }
        }
        return user;
    }
}
