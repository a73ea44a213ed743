/*
 * Renders a MudSelect dropdown whose options are the regions in BillingRegions, each labelled with
 * its Name. The shown choice comes from the BillingRegion parameter, and a pick is handed straight
 * to BillingRegionChanged. The component never assigns BillingRegion itself, so the selection it
 * shows is whatever the parent passes back in.
 */
using AdminSite.Models;
using Common.Contracts.Customers;
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AdminSite.Components
{
    [Authorize]
    public class BillingRegionSelectionComponent : ComponentBase
    {
        /// <summary>
        /// Options come only from this list. It starts empty, so when no list is passed the select
        /// opens with no items.
        /// </summary>
        [Parameter] public List<Common.Contracts.BillingRegions.ListBillingRegionResponse> BillingRegions { get; set; } = [];

        [Parameter] public Common.Contracts.BillingRegions.ListBillingRegionResponse? BillingRegion { get; set; }
        [Parameter] public EventCallback<Common.Contracts.BillingRegions.ListBillingRegionResponse> BillingRegionChanged { get; set; }

        [Parameter] public bool Disabled { get; set; } = false;
        [Parameter] public bool Clearable { get; set; } = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudSelect<Common.Contracts.BillingRegions.ListBillingRegionResponse>>(0);
            builder.AddComponentParameter(1, "Clearable", Clearable);
            builder.AddComponentParameter(2, "Value", BillingRegion);
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<Common.Contracts.BillingRegions.ListBillingRegionResponse>(this, BillingRegionChanged));
            // The label text is fixed here, and callers cannot change it.
            builder.AddComponentParameter(4, "Label", "Billing Region");
            builder.AddComponentParameter(5, "Disabled", Disabled);
            // Every use of this component gets the outlined style and a dropdown anchored
            // bottom-centre.
            builder.AddComponentParameter(6, "Variant", Variant.Outlined);
            builder.AddComponentParameter(7, "AnchorOrigin", Origin.BottomCenter);
            // The field shows the chosen region's name rather than the object's type name.
            builder.AddComponentParameter(13, "ToStringFunc", new Func<Common.Contracts.BillingRegions.ListBillingRegionResponse?, string?>(b => b?.Name));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(items =>
            {
                // Options appear in the list's own order, and nothing here sorts or filters them.
                foreach (var billingRegion in BillingRegions)
                {
                    items.OpenComponent<MudSelectItem<Common.Contracts.BillingRegions.ListBillingRegionResponse>>(9);
                    // The select looks an item up by the value it first had, so a reloaded list must
                    // not hand a shown item another region.
                    items.SetKey(billingRegion);
                    items.AddComponentParameter(10, "Value", billingRegion);
                    items.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, billingRegion?.Name)));
                    items.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
    }
}
