using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace AdminSite.DataServices.Integrations;

/// <summary>
/// Attaches the signed-in user's access token to requests sent to the LinenHub API and the Elsa
/// workflow server; requests to any other address are sent without it.
/// </summary>
public class TokenHandler : AuthorizationMessageHandler
{
    public TokenHandler(IAccessTokenProvider provider, NavigationManager navigation, IConfiguration configuration)
        : base(provider, navigation)
    {
        ConfigureHandler(authorizedUrls: [configuration["LinenHub:Url"]!, configuration["Elsa:Url"]!]);
    }
}
