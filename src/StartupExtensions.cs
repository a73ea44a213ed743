using Blazored.LocalStorage;
using Elsa.Api.Client.Options;
using Elsa.Studio.Core.BlazorWasm.Extensions;
using Elsa.Studio.Extensions;
using Elsa.Studio.Shell.Extensions;
using Elsa.Studio.Workflows.Designer.Extensions;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using AdminSite.Auth;
using AdminSite.DataServices.Interfaces;
using AdminSite.Services;
using Microsoft.AspNetCore.Authorization;
using MudBlazor.Services;
using System.IdentityModel.Tokens.Jwt;
using Toolbelt.Blazor.Extensions.DependencyInjection;
using AdminSite.DataServices.Integrations;
using Common.Clients.LinenHub;
using Elsa.Studio.Workflows.Extensions;

namespace AdminSite;

public static class StartupExtensions
{
    /// <summary>
    /// This is the main method to initialize a bunch of services for accessing all systems related to LinenHub
    /// </summary>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static WebAssemblyHostBuilder AddLinenHubServices(this WebAssemblyHostBuilder builder)
    {

        // This initializes the configuration by pulling all data in from all the config files that were loaded onto the Webassembly host builder earlier.
        var configuration = builder.Configuration;

        builder.Services.AddBlazoredLocalStorage();
        builder.Services.AddScoped<IUserService, UserService>();
        builder.Services.AddBlazorDownloadFile(ServiceLifetime.Scoped); // optional, default=Scoped
        builder.Services.AddSingleton<IRegionService, RegionService>();
        // This is registered scoped so the named clients' message handlers can resolve it.
        // AddRemoteBackend also refers to this type as its authentication handler.
        builder.Services.AddScoped<TokenHandler>();

        builder.Services.AddLoadingBarService();

        builder.UseLoadingBar();

        // A missing URL stops start-up here rather than failing on the first request.
        var linenHubUrl = configuration["LinenHub:Url"] ?? throw new Exception("LinenHub:Url is not set in the configuration");

        builder.Services.AddHttpClient("LinenHub", client =>
        {
            client.BaseAddress = new Uri(linenHubUrl);
        })
            .AddHttpMessageHandler<TokenHandler>();

        // This next code registers the ILinenHubApiClient service as an actual service that uses the interceptor, and since they were registered prior to that when the ILinenHubApiClient is called, it intercepts the ILinenHubApiClient requests (and checks the auth) before the call is sent to the LinenHub API
        builder.Services.AddScoped<ILinenHubApiClient, LinenHubApiClient>(serviceProvider =>
        {
            // The named client carries TokenHandler, so every LinenHub call has the signed-in
            // user's token attached before interception.
            var httpClient = serviceProvider.GetRequiredService<IHttpClientFactory>().CreateClient("LinenHub");
            // Requests then pass through the interceptor, which also drives the loading bar
            // registered above.
            var interceptedClient = httpClient.EnableIntercept(serviceProvider);

            return new LinenHubApiClient(interceptedClient);
        });

        // ---------- ELSA WORKFLOW AREA
        var elsaUrl = configuration["Elsa:Url"] ?? throw new Exception("Elsa:Url is not set in the configuration");

        builder.Services.AddHttpClient("Workflows", client =>
        {
            client.BaseAddress = new Uri(elsaUrl);
        })
            .AddHttpMessageHandler<TokenHandler>();

        // Same wiring as LinenHub: the token handler on the Workflows client, then the
        // interceptor.
        builder.Services.AddScoped<IWorkflowService, WorkflowService>(serviceProvider =>
        {
            var httpClient = serviceProvider.GetRequiredService<IHttpClientFactory>().CreateClient("Workflows");
            var interceptedClient = httpClient.EnableIntercept(serviceProvider);

            return new WorkflowService(interceptedClient);
        });
        // ---------- ENDL ELSA WORKFLOW AREA

        builder.Services.AddScoped<IAuthorizationHandler, HasPermissionsHandler>();
        builder.Services.AddScoped<JwtSecurityTokenHandler>();

        builder.Services.AddAuthorizationCore(options =>
        {
            // Add permissions to options:
            var commonAssembly = System.Reflection.Assembly.Load("Common");

            // Only classes named exactly Permissions under a namespace containing Common.Contracts
            // are scanned. A permissions class with any other name adds no policies, and pages
            // that use its constants would have no matching policy.
            var permissionClassesCollection = commonAssembly.GetTypes().Where(t =>
            t.IsClass
            && t.Name == "Permissions"
            && t.Namespace?.Contains("Common.Contracts") == true
            );

            foreach (var permissionsClass in permissionClassesCollection)
            {
                // IsLiteral with !IsInitOnly keeps const strings only. Static readonly fields are
                // skipped, so a permission declared that way never gets a policy.
                var classPermissions = permissionsClass.GetFields(
                   System.Reflection.BindingFlags.Static
                   | System.Reflection.BindingFlags.Public
                   | System.Reflection.BindingFlags.FlattenHierarchy)
                   .Where(fi => fi.IsLiteral && !fi.IsInitOnly && fi.FieldType == typeof(string))
                   .Select(x => x.GetValue(null)?.ToString());
                // Proceed only valid perissions (in case FieldInfo does not meet the criteria chosen)
                foreach (var permission in classPermissions)
                {
                    if (permission != null)
                    {
                        // Each permission string becomes a policy of the same name, so pages
                        // authorize by that constant's value. A duplicate value in two Permissions
                        // classes would register the same policy name twice. The issuer is built
                        // from Auth0:Domain with a trailing slash, and an unset domain still
                        // yields a policy.
                        options.AddPolicy(permission, policy => policy.Requirements.Add(new HasPermissionRequirement(permission, $"https://{builder.Configuration["Auth0:Domain"]}/")));
                    }
                }
            }
        });

        return builder;
    }



    /// <summary>
    /// This is the main method for registering the services for the workflow editor/viewer.
    /// </summary>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static WebAssemblyHostBuilder AddElsaServices(this WebAssemblyHostBuilder builder)
    {

        builder.RootComponents.RegisterCustomElsaStudioElements();

        // Register services.
        builder.Services.AddCore();
        builder.Services.AddShell(options =>
        {
            // Require authenticated users for all workflows.
            options.DisableAuthorization = false;
        });

        builder.Services.AddRemoteBackend(elsaClient =>
        {
            elsaClient.AuthenticationHandler = typeof(TokenHandler);
        }, options =>
        options.Url = new Uri(builder.Configuration["Elsa:Url"] + "/elsa/api")
        );

        // Add the workflows module.
        builder.Services.AddWorkflowsModule();

        return builder;

    }


    /// <summary>
    /// This is the main method for adding Auth0 services.
    /// </summary>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static WebAssemblyHostBuilder AddAuth0Services(this WebAssemblyHostBuilder builder)
    {
        var auth0Audience = builder.Configuration["Auth0:Audience"] ?? throw new Exception("Auth0:Audience is not set in the configuration");

        builder.Services.AddOidcAuthentication(options =>
        {
            // Binding comes first so the audience, response type and logout URI below override any
            // matching keys in the Auth0 section.
            builder.Configuration.Bind("Auth0", options.ProviderOptions);
            // Adding an audience key that the bound options already contain would throw.
            options.ProviderOptions.AdditionalProviderParameters.Add("audience", auth0Audience);
            // The authorization code flow is used rather than implicit.
            options.ProviderOptions.ResponseType = "code";
            // Sign-out returns to the app root, where Auth.razor's logout callback handling takes
            // over.
            options.ProviderOptions.PostLogoutRedirectUri = builder.HostEnvironment.BaseAddress;
            // Roles come in the id token's "role" claim (pages check them with Authorize(Roles)).
            options.UserOptions.RoleClaim = "role";
        }).AddAccountClaimsPrincipalFactory<RoleClaimsPrincipalFactory>();

        return builder;
    }




    /// <summary>
    /// This is the main method for adding the MudBlazor services.
    /// </summary>
    /// <param name="builder"></param>
    /// <returns></returns>
    public static WebAssemblyHostBuilder AddMudBlazorServices(this WebAssemblyHostBuilder builder)
    {


        builder.Services.AddMudServices(config =>
        {
            config.SnackbarConfiguration.PositionClass = MudBlazor.Defaults.Classes.Position.BottomLeft;
            // Identical messages are all shown, appended at the bottom.
            config.SnackbarConfiguration.PreventDuplicates = false;
            config.SnackbarConfiguration.NewestOnTop = false;
            config.SnackbarConfiguration.ShowCloseIcon = true;
            // Each snackbar stays visible for 10 seconds (10000 ms), plus 500 ms transitions on
            // either side.
            config.SnackbarConfiguration.VisibleStateDuration = 10000;
            config.SnackbarConfiguration.HideTransitionDuration = 500;
            config.SnackbarConfiguration.ShowTransitionDuration = 500;
            config.SnackbarConfiguration.SnackbarVariant = MudBlazor.Variant.Filled;

        });

        return builder;
    }

}
