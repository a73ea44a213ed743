/*
 * Wraps a MudBlazor select of region ids that stays unrendered until the inherited Ready flag is
 * set, then lists one option per entry of the inherited AllowedRegions, showing each region's
 * name. The RegionId value and RegionIdChanged callback follow the Blazor pair naming that a
 * parent can use with @bind-RegionId, and For is handed to the select for validation.
 */
using AdminSite.Models;
using Common.Contracts.Regions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Linq.Expressions;

namespace AdminSite.Components
{
    /// <summary>
    /// Region Selection Component
    /// </summary>
    [Authorize]
    public class RegionSelectionComponent : LinenHubComponentBase
    {
        /// <summary>
        /// The selected Region ID.
        /// </summary>
        [Parameter] public int RegionId { get; set; }
        /// <summary>
        /// Event-callback when the selected Region ID is changed.
        /// </summary>
        [Parameter] public EventCallback<int> RegionIdChanged { get; set; }
        /// <summary>
        /// For validation et al. Points to the corresponding property on our model.
        /// </summary>
        [Parameter] public Expression<Func<int>> For { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Until Ready is true the component renders nothing at all.
            if (Ready)
            {
                builder.OpenComponent<MudSelect<int>>(0);
                builder.AddAttribute(1, "For", For);
                builder.AddAttribute(2, "Value", RegionId);
                // Selecting an option raises RegionIdChanged with the region id; RegionId itself
                // changes only when the parent passes the new value back.
                builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<int>(this, RegionIdChanged));
                builder.AddAttribute(4, "Label", "Region");
                builder.AddAttribute(5, "MaxHeight", 200);
                builder.AddAttribute(6, "Dense", true);
                builder.AddAttribute(7, "ChildContent", (RenderFragment)(selectBuilder =>
                {
                    foreach (var region in AllowedRegions)
                    {
                        selectBuilder.OpenComponent<MudSelectItem<int>>(8);
                        // Options carry the id while their text is the name, so the select's value
                        // stays an int.
                        selectBuilder.AddAttribute(9, "Value", region.Id);
                        selectBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.AddContent(11, region?.Name);
                        }));
                        selectBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
        }
    }
}
