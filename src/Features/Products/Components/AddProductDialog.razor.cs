/*
 * Collects a description and product code for a new product, validates them through data
 * annotations, and sends them to the LinenHub client's product create call. The render tree is
 * built by hand: an EditForm wraps a MudDialog whose Cancel and Submit buttons drive the flow, and
 * a valid submit runs SubmitAsync. On success it notifies, navigates to the new product and closes
 * with Ok(true); on failure it notifies and closes with Ok(false). A region-change subscription
 * made in OnInitialized and removed in Dispose forces re-renders while the dialog is open.
 */
using Common.Clients.LinenHub;
using Common.Contracts.Products;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace AdminSite.Features.Products.Components;

[Authorize]
public class AddProductDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// Icon drawn to the left of the "New Product" title text.
    /// </summary>
    private const string ProductIcon = Icons.Material.Filled.VerifiedUser;

    /// <summary>
    /// Form model: both text fields write straight into it, SubmitAsync sends it, and
    /// BuildRenderTree renders nothing while it is null.
    /// </summary>
    CreateProductRequest? _product = new();
    [CascadingParameter] 
    public required MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public bool Open
    {
        get => _open;
        // The equality check makes OpenChanged fire only on a real change; the returned task is
        // not awaited.
        set
        {
            if (_open == value)
            {
                return;
            }

            _open = value;
            OpenChanged.InvokeAsync(value);
        }
    }

    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }

    [Inject]
    public required ILinenHubApiClient _lhClient { get; set; }

    [Inject]
    public required NavigationManager _navManager { get; set; }

    [Inject]
    public required ISnackbar _snackbarService { get; set; }

    /// <summary>
    /// Supplied as a cascading value rather than injected, so an ancestor must cascade it before
    /// OnInitialized subscribes to it.
    /// </summary>
    [CascadingParameter] 
    public required Services.IRegionService _regionService { get; set; }

    private bool _open;

    protected override void OnInitialized()
    {
        _regionService.RegionChanged += RegionServiceOnRegionChanged;

    }

    /// <summary>
    /// Only re-renders the dialog; the sender and event arguments are not read.
    /// </summary>
    private void RegionServiceOnRegionChanged(object sender, Services.RegionChangedEventArgs e)
    {
        StateHasChanged();
    }

    /// <summary>
    /// Detaches the handler so the region service no longer holds the dialog once it closes.
    /// </summary>
    public void Dispose() => _regionService.RegionChanged -= RegionServiceOnRegionChanged;

    private async Task SubmitAsync()
    {
        // Every product created through this dialog is sent with Enabled set to true.
        _product.Enabled = true;
        try
        {
           // The returned Id becomes the route segment of the product page opened next.
           var response = await _lhClient.Products.Create(_product);

           _snackbarService.Add("Product Added Successfully", Severity.Success);
            // The relative path is resolved against the app's base URI, and false keeps the
            // navigation client-side instead of forcing a full page load.
            _navManager.NavigateTo($"products/{response.Id}", false);
        }
        catch (Exception)
        {
            _snackbarService.Add("Product Failed to Add", Severity.Error);
            // Assigns the backing field directly, so OpenChanged is not raised on this path.
            _open = false;
            MudDialog.Close(DialogResult.Ok(false));
            return;
        }

        // Runs only after a successful create; a failure closes the dialog above with Ok(false).
        MudDialog.Close(DialogResult.Ok(true));
    }

    /// <summary>
    /// Dismisses the dialog as canceled, which callers can tell apart from the Ok(false) failure
    /// result.
    /// </summary>
    void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match the same element across
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_product == null)
        {
            return;
        }

        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", _product);
        // EditForm calls this only once validation of the model passes.
        builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitAsync));
        // The outer lambda receives the form's EditContext, which the Submit button uses to decide
        // whether it is enabled.
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            // Hooks data-annotation validation of CreateProductRequest into the EditContext.
            form.OpenComponent<DataAnnotationsValidator>(4);
            form.CloseComponent();
            form.AddMarkupContent(5, "\r\n        ");
            form.OpenComponent<MudDialog>(6);
            form.AddAttribute(7, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(8);
                title.AddComponentParameter(9, "Typo", Typo.h6);
                title.AddAttribute(10, "ChildContent", (RenderFragment)(text =>
                {
                    text.OpenComponent<MudIcon>(11);
                    text.AddComponentParameter(12, "Icon", ProductIcon);
                    text.AddComponentParameter(13, "Class", "mr-3 mb-n1");
                    text.CloseComponent();
                    text.AddMarkupContent(14, "\r\n                        New Product\r\n                    ");
                }));
                title.CloseComponent();
            }));
            form.AddAttribute(15, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTextField<string>>(16);
                content.AddComponentParameter(17, "Class", "mt-3");
                // The For expression links this field to validation messages for Description.
                content.AddComponentParameter(18, "For", (Expression<Func<string>>)(() => _product.Description));
                content.AddComponentParameter(19, "Label", "Description");
                content.AddComponentParameter(20, "Value", _product.Description);
                // Writing the new value back into the model completes a two-way binding, since
                // Value alone only displays it.
                content.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _product.Description = value));
                content.CloseComponent();
                content.AddMarkupContent(22, "\r\n                ");
                content.OpenComponent<MudTextField<string>>(23);
                content.AddComponentParameter(24, "Class", "mt-3");
                content.AddComponentParameter(25, "For", (Expression<Func<string>>)(() => _product.Sku));
                content.AddComponentParameter(26, "Label", "Product Code");
                content.AddComponentParameter(27, "Value", _product.Sku);
                content.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _product.Sku = value));
                content.CloseComponent();
            }));
            form.AddAttribute(29, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(30);
                actions.AddComponentParameter(31, "Variant", Variant.Filled);
                actions.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(33, "ChildContent", (RenderFragment)(label => label.AddContent(34, "Cancel")));
                actions.CloseComponent();
                actions.OpenComponent<MudButton>(35);
                actions.AddComponentParameter(36, "Variant", Variant.Filled);
                actions.AddComponentParameter(37, "ButtonType", ButtonType.Submit);
                // Validate runs full model validation on every render, so Submit stays disabled
                // until both fields pass their annotations.
                actions.AddComponentParameter(38, "Disabled", !context.Validate());
                actions.AddComponentParameter(39, "Color", Color.Success);
                actions.AddAttribute(40, "ChildContent", (RenderFragment)(label => label.AddContent(41, "Submit")));
                actions.CloseComponent();
            }));
            form.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
