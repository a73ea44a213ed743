using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common.Contracts.BillingRegions;
using AdminSite.Components;
using Common.Contracts.Customers;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MudBlazor.Extensions;

namespace AdminSite.Features.Customers.Components;

///<summary>
///This component allows users to filter customers by various parameters.
///</summary>
[Microsoft.AspNetCore.Authorization.Authorize]
public partial class CustomerAdvancedSearch : ComponentBase
{
    /// <summary>
    /// Starts collapsed. The markup writes the expanded state back here, so the panel keeps its
    /// open or closed state across re-renders.
    /// </summary>
    private bool _advancedSearchExpanded;

    ///<summary>
    ///The request object used for filtering customers. This is a required parameter.
    ///</summary>
    [EditorRequired]
    [Parameter]
    public ListCustomersRequest Request { get; set; } = null!;

    ///<summary>
    ///This is the list of Billing Regions that the user can choose from. This is a required parameter.
    ///</summary>
    [EditorRequired]
    [Parameter]
    public List<ListBillingRegionResponse> BillingRegions { get; set; } = null!;

    ///<summary>
    ///This callback is triggered whenever the request object changes. This is a required parameter.
    ///</summary>
    [EditorRequired]
    [Parameter]
    public EventCallback<ListCustomersRequest> RequestChanged { get; set; } = default!;

    private ListBillingRegionResponse? _selectedBillingRegion { get; set; } = null!;

    ///<summary>
    ///This method makes sure a request object exists and invokes the RequestChanged callback.
    ///</summary>
    private async Task ClearDate()
    {
        // The markup only renders while Request is non-null, but a null parameter is replaced with
        // a new request so the callback never receives null.
        Request ??= new ListCustomersRequest();
        // The same instance is passed back, so the parent sees the changes made to the shared
        // request object.
        await RequestChanged.InvokeAsync(Request);
    }

    ///<summary>
    ///This method is triggered when the on-hold status changes. It updates the request object and invokes the RequestChanged callback.
    ///</summary>
    private async Task OnHoldChanged(bool? value)
    {
        Request ??= new ListCustomersRequest();
        // Null drops the on-hold filter; true or false narrows the list.
        Request.OnHold = value;
        await RequestChanged.InvokeAsync(Request);
    }

    ///<summary>
    ///This method is triggered when the billing region changes. It updates the selected billing region, the request object, and invokes the RequestChanged callback.
    ///</summary>
    private async Task BillingRegionChanged(ListBillingRegionResponse value)
    {
        Request ??= new ListCustomersRequest();
        _selectedBillingRegion = value;
        // The region selector is clearable, so a null value clears the region filter instead of
        // keeping the previous Id.
        Request.BillingRegion = _selectedBillingRegion?.Id;
        await RequestChanged.InvokeAsync(Request);
    }

    ///<summary>
    ///This method is triggered when the enabled status changes. It updates the request object and invokes the RequestChanged callback.
    ///</summary>
    private async Task EnabledChanged(bool? value)
    {
        Request ??= new ListCustomersRequest();
        // Clicking the selected item in a ToggleSelection group deselects it and sends null. Null
        // means the enabled status is not filtered.
        Request.Enabled = value;
        await RequestChanged.InvokeAsync(Request);
    }

    ///<summary>
    ///This method is triggered when the test-customer status changes. It updates the request object and invokes the RequestChanged callback.
    ///</summary>
    private async Task TestCustomerChanged(bool? value)
    {
        Request ??= new ListCustomersRequest();
        Request.TestCustomer = value;
        await RequestChanged.InvokeAsync(Request);
    }

    private CancellationTokenSource _cts = new();
    private List<string> _tags = [];

    ///<summary>
    ///This method is triggered when the tags change. It updates the request object and invokes the RequestChanged callback.
    ///</summary>
    private async Task TagsChanged(List<string> value)
    {
        Request ??= new ListCustomersRequest();
        _tags = value;
        Request.Tags = _tags;
        await RequestChanged.InvokeAsync(Request);
    }

    ///<summary>
    ///This method is triggered when the tag search all status changes. It updates the request object and invokes the RequestChanged callback.
    ///</summary>
    private async Task TagSearchAllChanged(bool? value)
    {
        Request ??= new ListCustomersRequest();
        // Only true means all tags must match. Both false and null leave the switch labelled
        // "Any".
        Request.TagSearchAll = value;
        await RequestChanged.InvokeAsync(Request);
    }

}
