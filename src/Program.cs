/*
 * Blazor WebAssembly start-up: mounts App and HeadOutlet, registers the service groups, then
 * builds and runs the host.
 */
using AdminSite;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

builder.AddLinenHubServices()
    .AddElsaServices()
    .AddAuth0Services()
    .AddMudBlazorServices();

await builder.Build().RunAsync();
