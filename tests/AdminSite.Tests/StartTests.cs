/*
 * Covers start-up pieces shared by every page: the region picker in the layout and the region
 * service, which draws on the allowed-regions claim, local storage and the regions API. It also
 * covers the permission handler, which checks a permissions array in the access token. Region
 * tests get IRegionService from the test container, then sign in or make API calls fail to steer
 * it. Permission tests build a JWT with a chosen permissions payload and pass it to
 * HasPermissionsHandler through a stub IAccessTokenProvider. They then read whether the
 * requirement succeeded.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using AdminSite.Auth;
using AdminSite.Services;
using AdminSite.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using MudBlazor;
using Refit;

namespace AdminSite.Tests;

public class StartTests : AppTestContext
{
    [Fact]
    public async Task RegionPickerListsTheAllowedRegionsAndChoosingOneSetsTheCurrentRegion()
    {
        var layout = RenderInLayout<Features.Dashboard.Dashboard>();
        // With no region chosen, the picker reads All.
        layout.WaitForAssertion(() => Assert.Contains("All", layout.Find(".mud-appbar").TextContent), Wait);

        layout.Find(".mud-appbar .mud-menu button").Click();
        layout.WaitForAssertion(() => Assert.Equal(["All", "Victoria", "South Australia"],
            layout.FindComponents<MudMenuItem>().Select(i => i.Find("div").TextContent.Trim())), Wait);

        // Index 2 is South Australia in the list checked above, and the service must then hold
        // region 2 as current.
        await layout.InvokeAsync(() => layout.FindComponents<MudMenuItem>()[2].Find("div").Click());
        var regions = Get<IRegionService>();
        Assert.Equal(2, (await regions.GetCurrentRegionObject())?.Id);
        layout.WaitForAssertion(() => Assert.Contains("South Australia", layout.Find(".mud-appbar .mud-menu button").TextContent), Wait);
    }

    [Fact]
    public async Task RegionServiceReadsTheClaimAndDropsUnknownRegions()
    {
        var regions = Get<IRegionService>();
        Assert.True(regions.IsAllRegionSelected());

        // Region 9 in the claim matches no known region and is dropped, so only region 1 is
        // allowed.
        SignIn("viewer@example.com", "[1,9]");
        Assert.Equal([1], (await regions.GetAllowedRegions())!.Select(r => r.Id));
    }

    [Fact]
    public async Task RegionChosenBeforeAReloadIsTheCurrentRegion()
    {
        // The region is stored before the service is first resolved, as after a reload, and the
        // service must take it up as current.
        await Get<Blazored.LocalStorage.ILocalStorageService>().SetItemAsync("CurrentRegion", 2);
        var regions = Get<IRegionService>();

        Assert.Equal(2, (await regions.GetCurrentRegionObject())?.Id);
        Assert.False(regions.IsAllRegionSelected());
    }

    [Fact]
    public async Task RegionServiceAnswersAgainAfterTheRegionsCallFailed()
    {
        string? failing = "/api/regions";
        // Calls to /api/regions fail while failing holds that path, and clearing it lets them
        // through again.
        FailWithTextError(() => failing);
        var regions = Get<IRegionService>();
        await Assert.ThrowsAsync<ApiException>(() => regions.GetCurrentRegionObject());
        // WaitAsync bounds each call by Wait, so a service left locked after the failure fails the
        // test instead of hanging it; once calls pass, it must return both regions.
        await Assert.ThrowsAsync<ApiException>(() => regions.GetAllowedRegions().WaitAsync(Wait));

        failing = null;
        Assert.Equal([1, 2], (await regions.GetAllowedRegions().WaitAsync(Wait))!.Select(r => r.Id));
    }

    [Fact]
    public async Task RegionServiceAllowsNoRegionWithoutTheClaim()
    {
        // Without any region claim the allowed list is empty rather than every region.
        Auth.SetClaims(new Claim("name", "someone@example.com"));
        Assert.Empty((await Get<IRegionService>().GetAllowedRegions())!);
    }

    [Theory]
    [InlineData("[\"read:devices\"]", "read:devices", true)]
    [InlineData("[\"read:devices\"]", "write:devices", false)]
    [InlineData("[\"*\"]", "write:devices", true)]
    [InlineData(null, "read:devices", false)]
    public async Task PermissionsHandlerGrantsExactPermissionsOrStar(string? permissions, string required, bool granted)
    {
        // The token carries only sub unless permissions are given, so the null row tests a token
        // with no permissions claim at all.
        var token = new JwtSecurityToken(claims: [new Claim("sub", "1")]);
        if (permissions != null)
        {
            // permissions is parsed as a JSON string array into the payload, so "*" grants any
            // permission while a different exact name grants nothing.
            token.Payload["permissions"] = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(permissions);
        }
        Assert.Equal(granted, await Authorize(new TokenProvider(new JwtSecurityTokenHandler().WriteToken(token)), required));
    }

    [Fact]
    public async Task PermissionsHandlerGrantsNothingWithoutAToken()
    {
        Assert.False(await Authorize(new TokenProvider(null), "read:devices"));
    }

    private static async Task<bool> Authorize(IAccessTokenProvider tokens, string permission)
    {
        // The handler reads permissions from the access token the provider gives, not from the
        // principal, which is empty here.
        var requirement = new HasPermissionRequirement(permission, "https://127.0.0.1:5100/");
        var context = new AuthorizationHandlerContext([requirement], new ClaimsPrincipal(), null);
        await new HasPermissionsHandler(tokens, new JwtSecurityTokenHandler()).HandleAsync(context);
        return context.HasSucceeded;
    }

    private class TokenProvider(string? token) : IAccessTokenProvider
    {
        /// <summary>
        /// A null token yields a RequiresRedirect result pointing to authentication/login; any
        /// other token yields a Success result that expires an hour from now.
        /// </summary>
        public ValueTask<AccessTokenResult> RequestAccessToken() => new(token == null
            ? new AccessTokenResult(AccessTokenResultStatus.RequiresRedirect, null!, "authentication/login", null)
            : new AccessTokenResult(AccessTokenResultStatus.Success, new AccessToken { Value = token, Expires = DateTimeOffset.Now.AddHours(1) }, null!, null));

        /// <summary>
        /// The options are ignored, so both overloads return the same result.
        /// </summary>
        public ValueTask<AccessTokenResult> RequestAccessToken(AccessTokenRequestOptions options) => RequestAccessToken();
    }
}
