/*
 * Shows one product, addressed by the numeric id in the route, to users who pass the read policy,
 * and lets users who also pass the write policy edit its name and code. OnParametersSetAsync loads
 * the product through the injected client into the product field and sets notFound.
 * BuildRenderTree draws either a not-found heading or the product form from that shared state.
 * Edits are written straight into the loaded product object, and SaveChanges sends that object
 * back; editMode and formIsValid, set by the buttons and the form, decide whether the fields are
 * read-only and whether saving may go ahead.
 */
using Common.Clients.LinenHub;
using Common.Contracts.Products;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace AdminSite.Features.Products;

/// <summary>
/// Both attributes apply, so a user must be signed in and must also satisfy the read:products
/// policy.
/// </summary>
[Authorize]
[Authorize(Policy = "read:products")]
[Route("/products/{id}")]
public class Detail : ComponentBase
{
    /// <summary>
    /// When true, the two text fields are editable and the Save button replaces Edit; it starts
    /// false, so the page opens read-only.
    /// </summary>
    private bool editMode;
    /// <summary>
    /// Set only after a load attempt, so it stays false while the first request is still running.
    /// </summary>
    private bool notFound = false;
    
    /// <summary>
    /// Holds the loaded product; the form's fields change its properties in place, and the page
    /// title and SaveChanges read from it.
    /// </summary>
    private GetProductResponse? product;
    
    /// <summary>
    /// Written only by the MudForm's IsValidChanged callback; it starts false, so saving is refused
    /// until the form reports it is valid.
    /// </summary>
    private bool formIsValid = false;

    /// <summary>
    /// The client whose Products endpoints fetch and update products.
    /// </summary>
    [Inject] public required ILinenHubApiClient renneDexDataService { get; set; }
    [Inject] public required ISnackbar snackbar { get; set; }
    
    /// <summary>
    /// Arrives from the route as text and is parsed to an int in OnParametersSetAsync.
    /// </summary>
    [Parameter] public string? Id { get; set; }
    
    /// <summary>
    /// Runs on first load and again whenever the route parameter changes while the same component
    /// instance is kept.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // A null Id leaves whatever product and notFound values are already held.
        if (Id == null) return;

        // An unknown id comes back as 404, which counts as no product, as does a non-numeric route
        // value such as "/products/abc", on which int.Parse throws.
        try
        {
            // A number too large for an int makes int.Parse throw OverflowException, and any other
            // ApiException status is not caught either, so those errors leave this method.
            product = await renneDexDataService.Products
                .Get(new GetProductRequest() { Id = int.Parse(Id) });
        }
        catch (Refit.ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // Clears any product from an earlier id, so a stale product cannot stay on screen.
            product = null;
        }
        catch (FormatException)
        {
            product = null;
        }

        // A null result sets the flag and a found one clears it, so when Id changes to an existing
        // product in this component instance, the product shows.
        notFound = product is null;
        
        // Queues a render with the new product or the not-found state.
        StateHasChanged();
    }

    /// <summary>
    /// Called from the Save Changes button, which only users who pass the write policy see.
    /// </summary>
    private async Task SaveChanges()
    {
        // The Save button is already disabled while the form is invalid; this check also blocks a
        // save when nothing is loaded.
        if (product is null || !formIsValid)
        {
            ShowUpdateFailed();
            return;
        }

        try
        {
            // Enabled cannot be edited on this page, so the value loaded with the product is sent
            // back unchanged.
            await renneDexDataService.Products.Update(new UpdateProductRequest
            {
                Description = product.Description,
                Enabled = product.Enabled,
                Id = product.Id,
                Sku = product.Sku
            });
            
            snackbar.Add("Product Updated", Severity.Success);
        }
        catch
        {
            // The failure path leaves edit mode through ShowUpdateFailed, but the edited values stay in product,
            // so the read-only fields keep showing the unsaved text.
            ShowUpdateFailed();
            return;
        }

        // Reached only after a successful update, which puts both fields back into read-only mode.
        editMode = false;
    }

    /// <summary>
    /// The tree is built by hand, so each sequence number is a fixed literal tied to its place in
    /// the code; this lets Blazor match frames between renders, and the numbers must not be
    /// computed at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An unknown or unparsable id renders only this heading and nothing else.
        if (notFound)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h5);
            builder.AddComponentParameter(2, "Color", Color.Primary);
            builder.AddComponentParameter(3, "Class", "mb-4");
            builder.AddAttribute(4, "ChildContent", new RenderFragment(text =>
            {
                text.AddContent(5, "Product Not found");
            }));
            builder.CloseComponent();
            return;
        }

        // No product and no not-found flag means the load has not finished, or Id was null, so
        // nothing is drawn yet.
        if (product is null) return;

        builder.OpenComponent<MudText>(6);
        builder.AddComponentParameter(7, "Typo", Typo.h5);
        builder.AddComponentParameter(8, "Color", Color.Primary);
        builder.AddComponentParameter(9, "Class", "mb-4");
        builder.AddAttribute(10, "ChildContent", new RenderFragment(text =>
        {
            // Reads the same Description that the Name field edits, so the title follows edits
            // once the field reports a new value.
            text.AddContent(11, product.Description);
        }));
        builder.CloseComponent();

        // A tab strip holding a single panel, which wraps the details card.
        builder.OpenComponent<MudTabs>(13);
        builder.AddComponentParameter(14, "Elevation", 25);
        builder.AddComponentParameter(15, "Color", Color.Transparent);
        builder.AddComponentParameter(16, "Rounded", true);
        builder.AddComponentParameter(17, "PanelClass", "mt-6");
        builder.AddAttribute(18, "ChildContent", new RenderFragment(tabs =>
        {
            tabs.OpenComponent<MudTabPanel>(19);
            tabs.AddComponentParameter(20, "Text", "Product Details");
            tabs.AddAttribute(21, "ChildContent", new RenderFragment(panel =>
            {
                panel.OpenComponent<MudItem>(22);
                panel.AddComponentParameter(23, "xs", 12);
                panel.AddAttribute(24, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudCard>(25);
                    item.AddComponentParameter(26, "Elevation", 25);
                    item.AddAttribute(27, "ChildContent", new RenderFragment(card =>
                    {
                        card.OpenComponent<MudCardHeader>(28);
                        card.AddAttribute(29, "CardHeaderContent", new RenderFragment(header =>
                        {
                            header.OpenComponent<MudText>(30);
                            header.AddAttribute(31, "ChildContent", new RenderFragment(text =>
                            {
                                text.AddContent(32, "Product Details");
                            }));
                            header.CloseComponent();
                        }));
                        card.CloseComponent();

                        card.OpenComponent<MudCardContent>(34);
                        card.AddAttribute(35, "ChildContent", new RenderFragment(content =>
                        {
                            content.OpenComponent<MudForm>(36);
                            // IsValid and IsValidChanged together bind the form's validity to
                            // formIsValid; the callback, created with this as receiver, re-renders
                            // the component, so the Save button's Disabled state follows.
                            content.AddComponentParameter(37, "IsValid", formIsValid);
                            content.AddComponentParameter(38, "IsValidChanged",
                                EventCallback.Factory.Create<bool>(this, value => formIsValid = value));
                            content.AddAttribute(39, "ChildContent", new RenderFragment(form =>
                            {
                                form.OpenComponent<MudGrid>(40);
                                form.AddAttribute(41, "ChildContent", new RenderFragment(grid =>
                                {
                                    grid.OpenComponent<MudItem>(42);
                                    grid.AddComponentParameter(43, "xs", 12);
                                    grid.AddComponentParameter(44, "md", 6);
                                    grid.AddAttribute(45, "ChildContent", new RenderFragment(field =>
                                    {
                                        field.OpenComponent<MudTextField<string>>(46);
                                        field.AddComponentParameter(47, "Required", true);
                                        field.AddComponentParameter(48, "RequiredError", "Name is required!");
                                        // Read-only until Edit is clicked; Required validation
                                        // still applies to the field in either mode.
                                        field.AddComponentParameter(49, "ReadOnly", !editMode);
                                        field.AddComponentParameter(50, "Label", "Name");
                                        field.AddComponentParameter(51, "Variant", Variant.Outlined);
                                        field.AddComponentParameter(52, "Value", product.Description);
                                        field.AddComponentParameter(53, "ValueChanged",
                                            EventCallback.Factory.Create<string>(this, value => product.Description = value));
                                        field.CloseComponent();
                                    }));
                                    grid.CloseComponent();

                                    grid.OpenComponent<MudItem>(55);
                                    grid.AddComponentParameter(56, "xs", 12);
                                    grid.AddComponentParameter(57, "md", 6);
                                    grid.AddAttribute(58, "ChildContent", new RenderFragment(field =>
                                    {
                                        field.OpenComponent<MudTextField<string>>(59);
                                        field.AddComponentParameter(60, "Required", true);
                                        field.AddComponentParameter(61, "RequiredError", "Product Code is required!");
                                        field.AddComponentParameter(62, "ReadOnly", !editMode);
                                        field.AddComponentParameter(63, "Label", "Product Code");
                                        field.AddComponentParameter(64, "Variant", Variant.Outlined);
                                        field.AddComponentParameter(65, "Value", product.Sku);
                                        field.AddComponentParameter(66, "ValueChanged",
                                            EventCallback.Factory.Create<string>(this, value => product.Sku = value));
                                        field.CloseComponent();
                                    }));
                                    grid.CloseComponent();
                                }));
                                form.CloseComponent();
                            }));
                            content.CloseComponent();
                        }));
                        card.CloseComponent();

                        // Users who fail write:products get no action area at all, only the
                        // read-only fields.
                        card.OpenComponent<AuthorizeView>(68);
                        card.AddComponentParameter(69, "Policy", "write:products");
                        // The AuthenticationState context is not used; the policy check alone
                        // decides whether the buttons appear.
                        card.AddAttribute(70, "Authorized", new RenderFragment<AuthenticationState>(context => actions =>
                        {
                            actions.OpenComponent<MudCardActions>(71);
                            actions.AddComponentParameter(72, "Class", "pb-4 pl-4");
                            actions.AddAttribute(73, "ChildContent", new RenderFragment(buttons =>
                            {
                                // While the page is not in edit mode, only Edit is drawn, and the
                                // return skips the Save button.
                                if (!editMode)
                                {
                                    buttons.OpenComponent<MudButton>(74);
                                    buttons.AddComponentParameter(75, "Variant", Variant.Filled);
                                    buttons.AddComponentParameter(76, "Color", Color.Info);
                                    buttons.AddComponentParameter(77, "Class", "ml-auto");
                                    buttons.AddComponentParameter(78, "onclick",
                                        EventCallback.Factory.Create<MouseEventArgs>(this, () => editMode = true));
                                    buttons.AddAttribute(79, "ChildContent", new RenderFragment(text =>
                                    {
                                        text.AddContent(80, "Edit");
                                    }));
                                    buttons.CloseComponent();
                                    return;
                                }

                                buttons.OpenComponent<MudButton>(81);
                                // Disabled while the form is invalid; SaveChanges repeats the
                                // check on its side.
                                buttons.AddComponentParameter(82, "Disabled", !formIsValid);
                                buttons.AddComponentParameter(83, "Variant", Variant.Filled);
                                buttons.AddComponentParameter(84, "Color", Color.Primary);
                                buttons.AddComponentParameter(85, "Class", "ml-auto");
                                buttons.AddComponentParameter(86, "onclick",
                                    EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveChanges()));
                                buttons.AddAttribute(87, "ChildContent", new RenderFragment(text =>
                                {
                                    text.AddContent(88, "Save Changes");
                                }));
                                buttons.CloseComponent();
                            }));
                            actions.CloseComponent();
                        }));
                        card.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                panel.CloseComponent();
            }));
            tabs.CloseComponent();
        }));
        builder.CloseComponent();

        // The Back button sits outside the tabs, below the card.
        builder.OpenComponent<MudItem>(90);
        builder.AddComponentParameter(91, "xs", 12);
        builder.AddAttribute(92, "ChildContent", new RenderFragment(item =>
        {
            item.OpenComponent<MudButton>(93);
            item.AddComponentParameter(94, "Variant", Variant.Outlined);
            item.AddComponentParameter(95, "StartIcon", Icons.Material.Filled.KeyboardArrowLeft);
            item.AddComponentParameter(96, "Size", Size.Medium);
            item.AddComponentParameter(97, "Color", Color.Default);
            item.AddComponentParameter(98, "Class", "ma-2");
            // A relative link, resolved against the app's base URI.
            item.AddComponentParameter(99, "Href", "products");
            item.AddAttribute(100, "ChildContent", new RenderFragment(text =>
            {
                text.AddContent(101, "Back");
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }
    
    /// <summary>
    /// Used both when SaveChanges refuses to save and when the update call throws; in both cases it
    /// shows an error and leaves edit mode.
    /// </summary>
    private void ShowUpdateFailed()
    {
        snackbar.Add("Product failed to update.", Severity.Error);
        editMode = false;
    }
}
