using System.Linq.Expressions;
using AdminSite.Services;
using Common;
using Common.Clients.LinenHub;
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
    [Inject] public required ILinenHubApiClient _lhClient { get; set; }
    [Inject] public required NavigationManager _navManager { get; set; }
    [Inject] public required ISnackbar _snackbarService { get; set; }

    [CascadingParameter] public required ListRegionResponse CurrentRegion { get; set; } = null!;
    [CascadingParameter] public required List<ListRegionResponse> AllowedRegions { get; set; } = null!;


    private bool _open;
    [Parameter]
    public bool Open
    {
        get => _open;
        set
        {
            // Setting the same value again is ignored, so OpenChanged is not raised. A bound
            // parent writing the value back therefore does not loop.
            if (_open == value) return;
            _open = value;
            OpenChanged.InvokeAsync(value);
        }
    }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }

    private CreateCustomerRequest _customer = new();
    private CreateCustomerRequestValidator _validator = new();

    /// <summary>
    /// Region defaults are set once, before the first render.
    /// </summary>
    protected override void OnInitialized()
    {
        CheckRegion();
    }

    private void CheckRegion()
    {
        if (CurrentRegion is null) return;
        // An Id of 0 marks the all-regions view, so a real region must be chosen instead. Example:
        // with allowed regions 0, 3 and 5, both ids become 3. In a single-region view the current
        // region's Id is used as is.
        _customer.BillingRegionId = CurrentRegion.Id == 0 ? AllowedRegions.FirstOrDefault(x => x.Id != 0)!.Id : CurrentRegion.Id;
        // The service region starts out the same as the billing region. Only the all-regions form
        // lets the user change either one.
        _customer.RegionId = _customer.BillingRegionId;
    }

    private void RegionServiceOnPropertyChanged(object? sender, RegionChangedEventArgs e)
    {
        CheckRegion();
        StateHasChanged();
    }

    private async Task SubmitAsync()
    {
        // These flags are fixed on every submit. The form never offers them to the user.
        _customer.Enabled = true;
        _customer.IsStaff = false;
        _customer.OnHold = false;

        try
        {
            var resp = await _lhClient.Customers.Create(_customer);

            _snackbarService.Add("Customer Added Successfully", Severity.Success);

            // The path is relative, so it resolves against the app's base URI.
            _navManager.NavigateTo($"customers/{resp.Id}");
        }
        catch (Exception)
        {
            // On failure the entered values stay in _customer, so a retry resubmits them.
            _snackbarService.Add("Customer Failed to Add", Severity.Error);
            _open = false;
        }

    }

    private void Cancel()
    {
        Open = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders until the cascading region list is present. The region items and the
        // defaults above both depend on it.
        if (AllowedRegions is null) return;

        builder.OpenComponent<MudDrawer>(0);
        builder.AddComponentParameter(1, "Class", "pa-10");
        builder.AddComponentParameter(2, "Width", "500px");
        builder.AddComponentParameter(3, "Anchor", Anchor.End);
        builder.AddComponentParameter(4, "Elevation", 1);
        builder.AddComponentParameter(5, "Variant", DrawerVariant.Temporary);
        builder.AddComponentParameter(6, "Open", Open);
        // Closing the drawer from its own UI goes through the Open setter. The parent's
        // OpenChanged is then raised as well.
        builder.AddComponentParameter(7, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => Open = value));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(drawerBuilder =>
        {
            drawerBuilder.OpenComponent<MudDrawerHeader>(9);
            drawerBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenComponent<MudText>(11);
                headerBuilder.AddComponentParameter(12, "Typo", Typo.h6);
                headerBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(14, "Add Customer")));
                headerBuilder.CloseComponent();
            }));
            drawerBuilder.CloseComponent();

            drawerBuilder.OpenComponent<MudForm>(16);
            drawerBuilder.AddComponentParameter(17, "Model", _customer);
            // The validator's ValidateValue supplies per-field messages to the form.
            drawerBuilder.AddComponentParameter(18, "Validation", (Func<object, string, Task<IEnumerable<string>>>)_validator.ValidateValue);
            drawerBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(formBuilder =>
            {
                formBuilder.OpenComponent<MudTextField<string>>(20);
                formBuilder.AddComponentParameter(21, "Class", "mt-3");
                // The For expression ties the field to the model property, so validation messages
                // land on the right input.
                formBuilder.AddComponentParameter(22, "For", (Expression<Func<string>>)(() => _customer.Company));
                formBuilder.AddComponentParameter(23, "Label", "Customer Name");
                formBuilder.AddComponentParameter(24, "Value", _customer.Company);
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

                // The region pickers appear only in the all-regions view. Otherwise both ids stay
                // as CheckRegion set them.
                if (CurrentRegion?.Id == 0)
                {
                    formBuilder.OpenComponent<MudSelect<int>>(40);
                    formBuilder.AddComponentParameter(41, "Class", "mt-3");
                    formBuilder.AddComponentParameter(42, "For", (Expression<Func<int>>)(() => _customer.RegionId));
                    formBuilder.AddComponentParameter(43, "Label", "Region");
                    formBuilder.AddComponentParameter(44, "Variant", Variant.Outlined);
                    formBuilder.AddComponentParameter(45, "AnchorOrigin", Origin.BottomCenter);
                    formBuilder.AddComponentParameter(46, "Value", _customer.RegionId);
                    formBuilder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _customer.RegionId = value));
                    formBuilder.AddAttribute(48, "ChildContent", (RenderFragment)RenderRegionItems);
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<MudSelect<int>>(54);
                    formBuilder.AddComponentParameter(55, "Class", "mt-3");
                    formBuilder.AddComponentParameter(56, "For", (Expression<Func<int>>)(() => _customer.BillingRegionId));
                    formBuilder.AddComponentParameter(57, "Label", "Billing Region");
                    formBuilder.AddComponentParameter(58, "Variant", Variant.Outlined);
                    formBuilder.AddComponentParameter(59, "AnchorOrigin", Origin.BottomCenter);
                    formBuilder.AddComponentParameter(60, "Value", _customer.BillingRegionId);
                    formBuilder.AddComponentParameter(61, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _customer.BillingRegionId = value));
                    formBuilder.AddAttribute(62, "ChildContent", (RenderFragment)RenderRegionItems);
                    formBuilder.CloseComponent();
                }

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
            drawerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderRegionItems(RenderTreeBuilder builder)
    {
        // Id 0 is left out, so the all-regions entry can never be stored on a customer.
        foreach (var region in AllowedRegions.Where(x => x.Id != 0))
        {
            // The sequence numbers repeat for each item, which is allowed for siblings produced by
            // a loop.
            builder.OpenComponent<MudSelectItem<int>>(0);
            builder.AddComponentParameter(1, "Value", region.Id);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(3, region.Name)));
            builder.CloseComponent();
        }
    }
}
