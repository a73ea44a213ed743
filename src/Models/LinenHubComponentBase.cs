/*
 * Base class for pages that need the current region and a shared way to report API failures. On
 * initialisation it loads the current region and the allowed regions from the region service. Only
 * when the allowed list is non-empty does it subscribe to region changes, call
 * OnRegionReadyOrChangedAsync with firstLoad true and set Ready; otherwise each parameter update
 * retries the load. Later region changes refresh CurrentRegion and call the hook with firstLoad
 * false, and Dispose removes the subscription. ShowErrors and ExecuteTaskWithApiErrorHandlingAsync
 * turn exceptions into snackbars, and ShowErrors first parses a problem-details body into
 * LinenHubProblemDetails.
 */
using Common.Clients.LinenHub;
using Common.Contracts.Regions;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using AdminSite.Services;
using AdminSite.Components;
using Refit;
using System.Text.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor.Extensions;

namespace AdminSite.Models;

public class LinenHubComponentBase : ComponentBase, IDisposable
{
    [CascadingParameter]
    public required Task<AuthenticationState> AuthenticationState { get; set; }

    [Inject]
    public required ILinenHubApiClient LinenHubClient { get; set; }

    [Inject]
    public required NavigationManager Navigation { get; set; }

    [Inject]
    public required IDialogService DialogService { get; set; }

    [Inject]
    public required IWebAssemblyHostEnvironment Environment { get; set; }

    [Inject]
    private IRegionService RegionService { get; set; }

    [Inject]
    public required ISnackbar SnackbarService { get; set; }

    protected ListRegionResponse? CurrentRegion { get; private set; }

    /// <summary>
    /// Stays null until the service returns a non-empty list.
    /// </summary>
    protected List<ListRegionResponse>? AllowedRegions { get; private set; }

    /// <summary>
    /// Set only after the allowed list has been stored, the change handler attached and the
    /// first-load hook awaited; it never goes back to false.
    /// </summary>
    public bool Ready { get; private set; }

    protected override async Task OnInitializedAsync()
    {
        await this.InitialiseRegions();
        await base.OnParametersSetAsync();
    }

    /// <summary>
    /// CurrentRegion is assigned even when the allowed list is empty. StateHasChanged runs in both
    /// cases, so the page re-renders with whatever was loaded.
    /// </summary>
    private async Task InitialiseRegions()
    {
        this.CurrentRegion = await this.RegionService.GetCurrentRegionObject();
        var listRegions = await this.RegionService.GetAllowedRegions();
        
        if (listRegions != null && listRegions.Count > 0)
        {
            this.AllowedRegions = listRegions;
            // The handler is attached in the same branch that sets Ready, and later calls only run
            // while Ready is false, so it is attached at most once.
            this.RegionService.RegionChanged += this.OnRegionServiceOnRegionChanged;
            await this.OnRegionReadyOrChangedAsync(true);
            Ready = true;
        }
        StateHasChanged();
    }

    /// <summary>
    /// Removing a handler that was never attached leaves the event unchanged, so this also works
    /// when regions never loaded.
    /// </summary>
    public void Dispose()
    {
        this.RegionService.RegionChanged -= this.OnRegionServiceOnRegionChanged;
    }

    /// <summary>
    /// Runs after every parameter update. While the first load has found no allowed regions, each
    /// update repeats the whole region load.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        if (!Ready)
        {
            await this.InitialiseRegions();
        }
    }

    /// <summary>
    /// Matches the event's void delegate signature, so the code raising the event does not wait for
    /// the reload or the hook to finish.
    /// </summary>
    private async void OnRegionServiceOnRegionChanged(object? sender, RegionChangedEventArgs args)
    {
        var region = await this.RegionService.GetCurrentRegionObject();
        // A null lookup keeps the previous region, but the hook still runs with firstLoad false.
        if (region is not null)
        {
            this.CurrentRegion = region;
        }
        
        await this.OnRegionReadyOrChangedAsync(false);
        // The event comes from the service rather than from Blazor's own event handling, so
        // without this call the page would not re-render.
        this.StateHasChanged();
    }

    /// <summary>
    /// Override point for subclasses, called with true once after the first successful region load
    /// and with false after each region change.
    /// </summary>
    protected virtual Task OnRegionReadyOrChangedAsync(bool firstLoad)
    {
        return Task.CompletedTask;
    }

    protected bool IsAllRegionSelected()
    {
        return RegionService.IsAllRegionSelected();
    }

    public async Task<ListRegionResponse?> GetRegion(int id)
    {
        return await RegionService.GetRegionObject(id);
    }

    protected string GetEnvironment() => this.Environment.Environment;

    /// <summary>
    /// Returns null when no region is loaded or the all-regions choice is active; for example,
    /// region 5 selected gives 5, and all regions selected gives null.
    /// </summary>
    protected int? GetCurrentRegionIdOrDefault()
    {
        return this.CurrentRegion is not null && !this.RegionService.IsAllRegionSelected()
            ? this.CurrentRegion.Id
            : null;
    }
    
    /// <summary>
    /// Uses -1 when no region is loaded and, unlike GetCurrentRegionIdOrDefault, ignores the
    /// all-regions choice.
    /// </summary>
    protected int GetCurrentRegionId()
    {
        return this.CurrentRegion is null ? -1 : this.CurrentRegion.Id;
    }

    protected void AddSnackbar(string message, Severity severity = Severity.Normal, Action<SnackbarOptions>? configure = null, string key = "") {
        this.SnackbarService.Add(message, severity, configure, key);
    }

    /// <summary>
    /// Asks the service on each call instead of reading the cached CurrentRegion.
    /// </summary>
    protected async Task<ListRegionResponse?> GetCurrentRegion()
    {
        return await RegionService.GetCurrentRegionObject();
    }

    /// <summary>
    /// Stays silent when the response has no body or its errors list deserialises to null. An empty
    /// errors list still shows the snackbar. A body that is not JSON shows the default error.
    /// </summary>
    protected void ShowErrors(ApiException ex)
    {
        if (ex.Content is null)
        {
            return;
        }

        // Case-insensitive matching lets camelCase keys such as errors fill the PascalCase
        // properties.
        var options = new JsonSerializerOptions 
        { 
            PropertyNameCaseInsensitive = true 
        };
        
        LinenHubProblemDetails? error;
        try
        {
            error = JsonSerializer.Deserialize<LinenHubProblemDetails>(ex.Content, options);
        }
        catch (JsonException)
        {
            ShowDefaultError(ex.Message);
            return;
        }
        if (error?.Errors is null)
        {
            return;
        }

        // The whole parsed object goes to the ErrorSnackbar component as its Error parameter.
        SnackbarService.Add<ErrorSnackbar>(new Dictionary<string, object>()
        {
            { "Error", error }
        }, Severity.Error, 
            conf =>
            {
                // The user must close this snackbar; the duration is given in milliseconds, so
                // 10000 is ten seconds.
                conf.RequireInteraction = true; 
                conf.VisibleStateDuration = 10000;
            });
    }

    protected void ShowDefaultError(string message)
    {
        // Appends the raw exception message and keeps the snackbar visible for 10000 ms, which is
        // ten seconds.
        AddSnackbar("Something went wrong with the request - " + message, Severity.Error, conf => conf.VisibleStateDuration = 10000);
    }
    
    protected async Task<bool?> ShowMessageBox(string title, string message, string yesText = "OK", string noText = "No", string? cancelText = null, DialogOptions? options = null)
    {
        return await DialogService.ShowMessageBox(title, message, yesText, noText, cancelText, options);
    }

    /// <summary>
    /// With forceLoad true, the browser loads the page from the server instead of routing inside
    /// the app. The returned task is already complete.
    /// </summary>
    protected Task NavigateTo(string uri, bool forceLoad = false)
    {
        if (forceLoad)
        {
            Navigation.NavigateTo(uri, forceLoad);
        }
        else
        {
            Navigation.NavigateTo(uri);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// The task arrives already started, so only its result or fault is handled here. Both failure
    /// branches return default, which is null for reference types and 0 for an int result, so a
    /// default value can also mean failure.
    /// </summary>
    protected async Task<T?> ExecuteTaskWithApiErrorHandlingAsync<T>(Task<T> task)
    {
        try
        {
            return await task;
        }
        catch (ApiException ex)
        {
            this.ShowErrors(ex);
            return default;
        }
        catch (Exception ex)
        {
            this.ShowDefaultError(ex.Message);
            return default;
        }
    }
}

/// <summary>
/// Shape of the body that ShowErrors reads. Errors starts as an empty list, but an explicit JSON
/// null replaces it with null, which ShowErrors treats as nothing to show.
/// </summary>
public class LinenHubProblemDetails
{
    public string Type { get; set; } = "about:blank";
    public string? Title { get; set; }
    public int Status { get; set; }
    public string? Detail { get; set; }
    public string? Instance { get; set; }
    public List<Error> Errors { get; set; } = new List<Error>();
    public string? TraceId { get; set; }
}

/// <summary>
/// One entry of the errors list, pairing a name with its reason.
/// </summary>
public class Error
{
    public string? Name { get; set; }
    public string? Reason { get; set; }
}
