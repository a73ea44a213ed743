/*
 * Decides a HasPermissionRequirement by fetching the user's access token, reading it as a JWT and
 * checking its "permissions" claim. The claim is parsed as a JSON list of strings, and the
 * requirement succeeds if the list holds the exact permission name or the wildcard "*". Every
 * early return leaves the requirement neither met nor failed, so the outcome rests on other
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdminSite.DataServices.Interfaces;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Newtonsoft.Json;

namespace AdminSite.Auth;

public class HasPermissionsHandler(
    IAccessTokenProvider accessTokenProvider,
    JwtSecurityTokenHandler jwtHandler) : AuthorizationHandler<HasPermissionRequirement>
{
    private               IAccessTokenProvider       _accessTokenProvider = accessTokenProvider;
    private               JwtSecurityTokenHandler    _jwtHandler          = jwtHandler;

    protected override async Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        HasPermissionRequirement            requirement)
    {
        var tokenResult = await _accessTokenProvider.RequestAccessToken();

        // When no token can be obtained, returning without Succeed leaves the requirement unmet.
        if(!tokenResult.TryGetToken(out var token))
        {
            return;
        }

        var jsonToken = _jwtHandler.ReadJwtToken(token.Value);

        jsonToken.Payload.TryGetValue("permissions", out var permissions);

        if(permissions is null)
        {
            return;
        }

        // The claim value's text is parsed as a JSON string array; a null result makes both checks
        // below false.
        var permissionList = JsonConvert.DeserializeObject<List<string>>(permissions.ToString() ?? string.Empty);

        if(permissionList?.Any(s => s == requirement.Permission) ?? false)
        {
            context.Succeed(requirement);
        }

        if(permissionList?.Any(s => s == "*") ?? false)
        {
            context.Succeed(requirement);
        }
    }
}
