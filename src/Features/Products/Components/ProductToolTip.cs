/*
 * Wraps any child content in a MudTooltip whose popup shows a product's description as a heading
 * and its SKU beneath it. When Product is null the null-conditional reads leave both text lines
 * empty instead of throwing.
 */
using Common.Contracts.Products;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AdminSite.Features.Products.Components;

[Authorize]
public class ProductToolTip : ComponentBase
{
    [Parameter] public ListProductResponse Product { get; set; }

    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(0);
        // The caller's content is rendered unchanged as the element that triggers the tooltip.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(child => child.AddContent(2, ChildContent)));
        builder.AddAttribute(3, "TooltipContent", (RenderFragment)(tip =>
        {
            tip.OpenComponent<MudText>(4);
            tip.AddComponentParameter(5, "Typo", Typo.h6);
            tip.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, Product?.Description)));
            tip.CloseComponent();
            tip.AddMarkupContent(8, "\r\n        ");
            tip.OpenComponent<MudText>(9);
            tip.AddComponentParameter(10, "Typo", Typo.body2);
            tip.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, Product?.Sku)));
            tip.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
