/*
 * Renders a MudBlazor dialog form that gathers a new customer's name, code, e-mail, region and
 * billing region into one CreateCustomerRequest and sends it through the LinenHub API client. On
 * initialization the region is settled first, and then that region's billing regions are fetched,
 * so the billing select opens on the region's first billing region. Choosing another region in the
 * picker reloads the billing list and its default. On submit a few fixed flags are set and the
 * customer is created. The dialog then closes with the new id and navigation moves to that
 * customer's page.
 */
using System.Linq.Expressions;
using AdminSite.Services;
using Common;
using Common.Clients.LinenHub;
using Common.Contracts.BillingRegions;
using Common.Contracts.Customers;
using Common.Contracts.Regions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace AdminSite.Features.Customers.Components;

[Authorize]
public class AddCustomerDialogue : ComponentBase
{
    /// <summary>
    /// Supplies both the billing region list for the chosen region and the create call made on
    /// submit.
    /// </summary>
    [Inject] public required ILinenHubApiClient _lhClient { get; set; }
    [Inject] public required NavigationManager _navManager { get; set; }
    [Inject] public required ISnackbar _snackbarService { get; set; }

    /// <summary>
    /// Supplied by the hosting dialog; SubmitAsync and Cancel close the dialog through this
    /// instance, so both depend on it being cascaded.
    /// </summary>
    [CascadingParameter] public required MudDialogInstance MudDialog { get; set; }

    /// <summary>The current region; null in the all-regions view.</summary>
    [Parameter] public ListRegionResponse? CurrentRegion { get; set; }
    [Parameter] public required List<ListRegionResponse> AllowedRegions { get; set; } = null!;

    /// <summary>
    /// The single model that every field reads and writes and that SubmitAsync sends. It is created
    /// with the component, so each opening of the dialog starts from a fresh request.
    /// </summary>
    private CreateCustomerRequest _customer = new();
    private CreateCustomerRequestValidator _validator = new();
    /// <summary>
    /// Holds the billing regions of _customer.RegionId as last loaded; both the billing select's
    /// items and its displayed name read this list.
    /// </summary>
    private List<ListBillingRegionResponse> _billingRegions = [];

    protected override async Task OnInitializedAsync()
    {
        // The region must be settled before the billing regions are fetched, since that request
        // filters by _customer.RegionId; swapping these calls would load the list for the wrong
        // region.
        CheckRegion();
        await LoadBillingRegions();
    }

    private void CheckRegion()
    {
        if (AllowedRegions is null) return;
        // No current region (or an Id of 0) marks the all-regions view, so a real region must be
        // chosen instead. Example: with allowed regions 0, 3 and 5, the id becomes 3. In a
        // single-region view the current region's Id is used as is.
        _customer.RegionId = CurrentRegion is null || CurrentRegion.Id == 0 ? AllowedRegions.FirstOrDefault(x => x.Id != 0)!.Id : CurrentRegion.Id;
    }

    /// <summary>
    /// Billing regions belong to a region: the list follows the region chosen, and its first
    /// billing region is the default.
    /// </summary>
    private async Task LoadBillingRegions()
    {
        // A response whose Data is null leaves an empty list, and the default set below then
        // becomes 0, which matches no item.
        _billingRegions = (await _lhClient.BillingRegions.List(new ListBillingRegionRequest { ParentRegionId = _customer.RegionId })).Data?.ToList() ?? [];
        _customer.BillingRegionId = _billingRegions.FirstOrDefault()?.Id ?? 0;
    }

    private void RegionServiceOnRegionChanged(object? sender, RegionChangedEventArgs e)
    {
        CheckRegion();
        StateHasChanged();
    }

    private async Task SubmitAsync()
    {
        // These three flags have no field in the form, so every customer created here is enabled,
        // not staff and not on hold.
        _customer.Enabled = true;
        _customer.IsStaff = false;
        _customer.OnHold = false;

        try
        {
            // Any exception thrown here skips the success message, the close and the navigation.
            var resp = await _lhClient.Customers.Create(_customer);

            _snackbarService.Add("Customer Added Successfully", Severity.Success);

            // The dialog result carries the new id to the code awaiting the dialog, and the
            // navigation then opens that customer's page, relative to the app's base address.
            MudDialog.Close(DialogResult.Ok(resp.Id));
            _navManager.NavigateTo($"customers/{resp.Id}");
        }
        catch (Exception)
        {
            // On failure the dialog stays open with the entered values, so a retry resubmits them.
            _snackbarService.Add("Customer Failed to Add", Severity.Error);
        }

    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders until the region list parameter is present. The region items and the
        // defaults above both depend on it.
        if (AllowedRegions is null) return;

        // The dialog's title ("Add Customer") comes from DialogService.Show.
        builder.OpenComponent<MudDialog>(0);
        // Sequence numbers are literals fixed per call site so that Blazor's diff can match frames
        // across renders. Giving the conditional region picker its own range (40 to 49) lets it
        // appear or vanish without shifting the numbers of the fields after it. New fields need
        // numbers that are not already used in the same fragment.
        builder.AddAttribute(8, "DialogContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<MudForm>(16);
            contentBuilder.AddComponentParameter(17, "Model", _customer);
            // MudForm calls this with the model and a property name for fields that have a For
            // expression, so each field's For must point at the matching _customer property for
            // its messages to show.
            contentBuilder.AddComponentParameter(18, "Validation", (Func<object, string, Task<IEnumerable<string>>>)_validator.ValidateValue);
            contentBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(formBuilder =>
            {
                formBuilder.OpenComponent<MudTextField<string>>(20);
                formBuilder.AddComponentParameter(21, "Class", "mt-3");
                formBuilder.AddComponentParameter(22, "For", (Expression<Func<string>>)(() => _customer.Company));
                formBuilder.AddComponentParameter(23, "Label", "Customer Name");
                formBuilder.AddComponentParameter(24, "Value", _customer.Company);
                // Value plus ValueChanged is used instead of two-way binding. The callback writes
                // straight into _customer, and because it is created with this component as
                // receiver, the component re-renders after each change.
                formBuilder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _customer.Company = value));
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<MudTextField<string>>(27);
                formBuilder.AddComponentParameter(28, "Class", "mt-3");
                formBuilder.AddComponentParameter(29, "For", (Expression<Func<string>>)(() => _customer.CustomerCode));
                formBuilder.AddComponentParameter(30, "Label", "Customer Code");
                formBuilder.AddComponentParameter(31, "Value", _customer.CustomerCode);
                formBuilder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _customer.CustomerCode = value));
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<MudTextField<string>>(34);
                formBuilder.AddComponentParameter(35, "Class", "mt-3");
                formBuilder.AddComponentParameter(36, "For", (Expression<Func<string>>)(() => _customer.Email));
                formBuilder.AddComponentParameter(37, "Label", "Email");
                formBuilder.AddComponentParameter(38, "Value", _customer.Email);
                formBuilder.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _customer.Email = value));
                formBuilder.CloseComponent();

                // The region picker appears only in the all-regions view. Otherwise the id stays as
                // CheckRegion set it.
                if (CurrentRegion is null || CurrentRegion.Id == 0)
                {
                    formBuilder.OpenComponent<MudSelect<int>>(40);
                    formBuilder.AddComponentParameter(41, "Class", "mt-3");
                    formBuilder.AddComponentParameter(42, "For", (Expression<Func<int>>)(() => _customer.RegionId));
                    formBuilder.AddComponentParameter(43, "Label", "Region");
                    formBuilder.AddComponentParameter(44, "Variant", Variant.Outlined);
                    formBuilder.AddComponentParameter(45, "AnchorOrigin", Origin.BottomCenter);
                    formBuilder.AddComponentParameter(46, "Value", _customer.RegionId);
                    // After the new region is stored, the billing list is reloaded for it. This
                    // also resets BillingRegionId to that region's first billing region, or to 0
                    // when it has none, and the component re-renders once the awaited load
                    // finishes.
                    formBuilder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<int>(this, async value => { _customer.RegionId = value; await LoadBillingRegions(); }));
                    formBuilder.AddAttribute(48, "ChildContent", (RenderFragment)RenderRegionItems);
                    // The field shows the chosen region's name rather than its id.
                    formBuilder.AddComponentParameter(49, "ToStringFunc", new Func<int, string?>(id => AllowedRegions.FirstOrDefault(x => x.Id == id)?.Name));
                    formBuilder.CloseComponent();
                }

                formBuilder.OpenComponent<MudSelect<int>>(54);
                formBuilder.AddComponentParameter(55, "Class", "mt-3");
                formBuilder.AddComponentParameter(56, "For", (Expression<Func<int>>)(() => _customer.BillingRegionId));
                formBuilder.AddComponentParameter(57, "Label", "Billing Region");
                formBuilder.AddComponentParameter(58, "Variant", Variant.Outlined);
                formBuilder.AddComponentParameter(59, "AnchorOrigin", Origin.BottomCenter);
                formBuilder.AddComponentParameter(60, "Value", _customer.BillingRegionId);
                formBuilder.AddComponentParameter(61, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _customer.BillingRegionId = value));
                formBuilder.AddAttribute(62, "ChildContent", (RenderFragment)RenderBillingRegionItems);
                // Gives null for an id missing from the current list, such as the 0 left when a
                // region has no billing regions.
                formBuilder.AddComponentParameter(63, "ToStringFunc", new Func<int, string?>(id => _billingRegions.FirstOrDefault(x => x.Id == id)?.Name));
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<MudButton>(67);
                formBuilder.AddComponentParameter(68, "Class", "mt-3");
                formBuilder.AddComponentParameter(69, "Variant", Variant.Filled);
                formBuilder.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                formBuilder.AddAttribute(71, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(72, "Cancel")));
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<MudButton>(74);
                formBuilder.AddComponentParameter(75, "Class", "mt-3");
                formBuilder.AddComponentParameter(76, "Variant", Variant.Filled);
                formBuilder.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
                formBuilder.AddComponentParameter(78, "Color", Color.Success);
                formBuilder.AddAttribute(79, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(80, "Submit")));
                formBuilder.CloseComponent();
            }));
            contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderRegionItems(RenderTreeBuilder builder)
    {
        // Id 0 is left out to match CheckRegion, which treats it as the all-regions marker, so
        // that entry can never be picked as a customer's region.
        foreach (var region in AllowedRegions.Where(x => x.Id != 0))
        {
            builder.OpenComponent<MudSelectItem<int>>(0);
            builder.AddComponentParameter(1, "Value", region.Id);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(3, region.Name)));
            builder.CloseComponent();
        }
    }

    private void RenderBillingRegionItems(RenderTreeBuilder builder)
    {
        // Items come from the last loaded list, so they change only when LoadBillingRegions runs
        // again.
        foreach (var billingRegion in _billingRegions)
        {
            builder.OpenComponent<MudSelectItem<int>>(0);
            builder.AddComponentParameter(1, "Value", billingRegion.Id);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(3, billingRegion.Name)));
            builder.CloseComponent();
        }
    }
}
