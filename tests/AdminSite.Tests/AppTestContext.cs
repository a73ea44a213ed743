using System.Net.Http.Headers;
using System.Security.Claims;
using AdminSite.DataServices.Interfaces;
using AdminSite.Services;
using AdminSite.Shared;
using Blazored.LocalStorage;
using Common.Clients.LinenHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Bunit.TestDoubles;

// Each test hosts its own backend and renders a page: run one at a time so the waits hold on a busy machine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdminSite.Tests;

/// <summary>
/// Renders the app's pages with its own services and the real LinenHubApiClient over the backend
/// stand-in hosted in process; bUnit's test authorization stands in for sign-in.
/// </summary>
public abstract class AppTestContext : BunitContext
{
    public static readonly string[] AllPolicies =
    [
        "read:customers", "read:customerusers", "read:dashboard", "read:devices", "read:events", "read:notifications",
        "read:prebillingsummaries", "read:products", "read:reports", "read:role", "write:adminusers", "write:customers",
        "write:customerusers", "write:devices", "write:notifications", "write:prebillingsummaries", "write:products", "write:role",
    ];

    protected WebApplicationFactory<Backend.Program> Backend { get; } = new();

    protected BunitAuthorizationContext Auth { get; }

    /// <summary>How long a test waits for the page to show what it expects.</summary>
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    protected global::Backend.Store Store => Backend.Services.GetRequiredService<global::Backend.Store>();

    protected AppTestContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddMudServices();
        Services.AddSingleton<ILocalStorageService, InMemoryLocalStorage>();
        Services.AddSingleton<IWebAssemblyHostEnvironment, TestHostEnvironment>();
        Services.AddScoped<IUserService, UserService>();
        Services.AddSingleton<IRegionService, RegionService>();
        Services.AddBlazorDownloadFile();
        Services.AddScoped<ILinenHubApiClient>(_ => new LinenHubApiClient(Backend.CreateClient()));
        Services.AddScoped<IWorkflowService>(_ => new WorkflowService(Backend.CreateClient()));

        Auth = AddAuthorization();
        SignIn("admin@example.com", "[1,2]", AllPolicies);
    }

    /// <summary>Signs in a user with the allowed-regions claim text and the policies the token grants.</summary>
    protected void SignIn(string email, string allowedRegions, params string[] policies)
    {
        Auth.SetAuthorized(email);
        Auth.SetClaims(new Claim("name", email), new Claim("https://rennedex.io/allowedRegions", allowedRegions));
        Auth.SetPolicies(policies);
    }

    /// <summary>Sends the user's bearer token with every API call, as the app's token handler does.</summary>
    protected void SendTokenOf(string email) => Services.AddScoped<ILinenHubApiClient>(_ =>
    {
        var client = Backend.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", global::Backend.Auth.IssueAccessToken(Backend.Services, email));
        return new LinenHubApiClient(client);
    });

    /// <summary>Sends every API call through a gateway that answers the given path with a plain-text error.</summary>
    protected void FailWithTextError(Func<string?> path) =>
        Services.AddScoped<ILinenHubApiClient>(_ => new LinenHubApiClient(Backend.CreateDefaultClient(new TextErrorGateway(path))));

    /// <summary>Renders the main layout around a page with its route parameters, as the router does.</summary>
    protected IRenderedComponent<MainLayout> RenderInLayout<TPage>(params (string Name, object? Value)[] parameters)
        where TPage : IComponent
    {
        return Render<MainLayout>(p => p.Add(x => x.Body, builder =>
        {
            builder.OpenComponent<TPage>(0);
            foreach (var (name, value) in parameters)
            {
                builder.AddAttribute(1, name, value);
            }
            builder.CloseComponent();
        }));
    }

    /// <summary>Opens the address in the app's own router, with its layout and sign-in checks, as the browser does.</summary>
    protected IRenderedComponent<MainLayout> RenderRoute(string uri)
    {
        Get<NavigationManager>().NavigateTo(uri);
        var app = Render<App>();
        app.WaitForAssertion(() => app.FindComponent<MainLayout>(), Wait);
        return app.FindComponent<MainLayout>();
    }

    /// <summary>Clicks the enabled button or open menu item with the text, once the page shows it.</summary>
    protected static void Click(IRenderedComponent<MainLayout> page, string text)
    {
        // The form's validity (and so a Save button's state) settles after the render.
        const string clickable = "button:not([disabled]), .mud-popover-open .mud-list-item";
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(clickable), b => b.TextContent.Trim() == text), Wait);
        page.InvokeAsync(() => page.FindAll(clickable).First(b => b.TextContent.Trim() == text).Click()).GetAwaiter().GetResult();
    }

    protected T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    protected override void Dispose(bool disposing)
    {
        // MudBlazor's services only dispose asynchronously.
        if (disposing)
        {
            DisposeAsync().AsTask().GetAwaiter().GetResult();
            Backend.Dispose();
        }
    }
}
