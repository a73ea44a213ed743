/*
 * Lets the user switch between the portals of a region through a drop-down menu. The menu shows
 * only once SelectedPortal has a non-empty name; before that the component shows a "No Portals in
 * Region" text when Portals is empty, or a "Loading.." button otherwise. Clicking a menu item runs
 * OnChangeHandler, which looks the portal up by id in Portals, stores it as SelectedPortal and
 * reports the id to the parent through OnStateChange.
 */
using AdminSite.Models;
using Common.Contracts.Devices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace AdminSite.Components
{
    /// <summary>
    /// MudMenu for selecting a portal
    /// </summary>
    [Authorize]
    public class PortalSelectionComponent : ComponentBase
    {
        [Parameter]
        public ListDeviceResponse SelectedPortal { get; set; }

        [Parameter]
        public EventCallback<int> OnStateChange { get; set; }
        /// <summary>
        /// Id of the selected portal, or 0 while none is selected.
        /// </summary>
        public int PortalId => SelectedPortal?.Id ?? 0;

        [Parameter]
        [EditorRequired]
        public List<ListDeviceResponse> Portals { get; set; } = new List<ListDeviceResponse>();

        /// <summary>
        /// First takes the earliest portal with the given id, so with duplicate ids the earlier
        /// entry wins; the local selection is updated before the parent is notified.
        /// </summary>
        protected async Task OnChangeHandler(int id)
        {
            // Update the SelectedPortal based on the selected id
            SelectedPortal = Portals.First(portal => portal.Id == id);

            // Invoke the event callback with the selected id
            await OnStateChange.InvokeAsync(id);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A named selection takes precedence, so the menu shows even when Portals is empty,
            // and then has no items.
            if (!string.IsNullOrEmpty(SelectedPortal?.Name))
            {
                builder.OpenComponent<MudMenu>(0);
                builder.AddAttribute(1, "EndIcon", Icons.Material.Filled.KeyboardArrowDown);
                builder.AddAttribute(2, "Label", SelectedPortal.Name);
                builder.AddAttribute(3, "Color", Color.Primary);
                builder.AddAttribute(4, "Variant", Variant.Outlined);
                builder.AddAttribute(5, "MaxHeight", 200);
                builder.AddAttribute(6, "Dense", true);
                builder.AddAttribute(7, "ChildContent", (RenderFragment)(menuBuilder =>
                {
                    foreach (var portal in Portals)
                    {
                        menuBuilder.OpenComponent<MudMenuItem>(8);
                        // The foreach variable is fresh per iteration, so each item's lambda
                        // passes its own portal's id.
                        menuBuilder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnChangeHandler(portal.Id)));
                        menuBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.AddContent(11, portal.Name);
                        }));
                        menuBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
            else if (Portals.Count == 0)
            {
                builder.OpenComponent<MudText>(12);
                builder.AddAttribute(13, "Color", Color.Primary);
                builder.AddAttribute(14, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(15, "No Portals in Region");
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudButton>(16);
                builder.AddAttribute(17, "Variant", Variant.Outlined);
                builder.AddAttribute(18, "Color", Color.Primary);
                builder.AddAttribute(19, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddContent(20, "Loading..");
                }));
                builder.CloseComponent();
            }
        }
    }
}
