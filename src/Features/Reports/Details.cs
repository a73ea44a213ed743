/*
 * Defines the routable page at /reports, rendered by a hand-written render tree rather than Razor
 * markup. It draws a breadcrumb trail, a heading, and a MudTabs strip whose four panels each host
 * one report component. Every panel is built by the static AddTabPanel helper, which wraps its
 * frames in a region. Tab order on screen follows the order of the AddTabPanel calls.
 */
using System.Collections.Generic;
using AdminSite.Features.Reports.Components;
using AdminSite.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AdminSite.Features.Reports
{
    /// <summary>
    /// Both attributes apply, so a user must be authenticated and also satisfy the "read:reports"
    /// policy.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "read:reports")]
    [Route("/reports")]
    public class Details : ComponentBase
    {
        /// <summary>
        /// The last crumb has no href and is disabled, so it shows as the current page rather than
        /// a link.
        /// </summary>
        private List<BreadcrumbItem> _breadCrumbs = new List<BreadcrumbItem>(){
            new BreadcrumbItem("Home", href: "/"),
            new BreadcrumbItem("Reports", href: null, disabled: true)
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literals that rise in source order, which is what Blazor's
            // diffing expects to match frames between renders.
            builder.OpenComponent<MudBreadcrumbs>(0);
            builder.AddComponentParameter(1, "Class", UiConstants.BreadCrumbStyle);
            builder.AddComponentParameter(2, "Items", _breadCrumbs);
            builder.CloseComponent();

            builder.OpenComponent<MudText>(3);
            builder.AddComponentParameter(4, "Typo", Typo.h5);
            builder.AddComponentParameter(5, "Color", Color.Primary);
            builder.AddComponentParameter(6, "Class", "mb-4");
            // The heading text is written through its own fragment builder, so its sequence starts
            // again at 0.
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Reports")));
            builder.CloseComponent();

            builder.OpenComponent<MudTabs>(8);
            builder.AddComponentParameter(9, "Elevation", 25);
            builder.AddComponentParameter(10, "Color", Color.Transparent);
            builder.AddComponentParameter(11, "Rounded", true);
            builder.AddComponentParameter(12, "PanelClass", "mt-6");
            // Each AddTabPanel call gets a distinct outer sequence, 0 to 3, inside this fragment.
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(tabs =>
            {
                AddTabPanel<ReportStockReconciliation>(tabs, 0, "Stock Reconciliation");
                AddTabPanel<ReportStockMovement>(tabs, 1, "Stock Movement");
                AddTabPanel<ReportAuditLog>(tabs, 2, "Audit Log");
                AddTabPanel<ReportCustomerAccrual>(tabs, 3, "Customer Accrual");
            }));
            builder.CloseComponent();
        }

        private static void AddTabPanel<TReport>(RenderTreeBuilder builder, int sequence, string text) where TReport : IComponent
        {
            // The region gives the helper its own sequence space, so the inner numbers 0 to 2 can
            // repeat across all four panels without colliding.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTabPanel>(0);
            builder.AddComponentParameter(1, "Text", text);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                // The report component is opened with no parameters, so the page passes it
                // nothing.
                content.OpenComponent<TReport>(0);
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
