/*
 * Renders one dense MudAlert for a kiosk, with Severity, Variant and Message all reading the
 * Status parameter. A not-ready kiosk is shown as an error. A ready kiosk holding items is shown
 * as a success, and one with no items as info.
 */
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using System;
using Microsoft.AspNetCore.Components;

namespace AdminSite.Features.Devices.Components.Detail.Status
{
    [Authorize]
    public class KioskStatus : ComponentBase
    {
        [Parameter]
        public Common.Core.Models.KioskStatus? Status { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Icon", Icons.Material.Outlined.Monitor);
            builder.AddComponentParameter(2, "Severity", Severity());
            builder.AddComponentParameter(3, "Variant", Variant());
            builder.AddComponentParameter(4, "Dense", true);
            builder.AddComponentParameter(5, "Class", "my-2");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)((contentBuilder) => {
                contentBuilder.AddContent(7, Message());
            }
            ));
            builder.CloseComponent();
        }

        protected Severity Severity()
        {
            // Both branches below assign result, so this Normal default is never returned. A null
            // Status falls into the else branch and yields Info, while Message returns empty text
            // for it.
            Severity result = MudBlazor.Severity.Normal;
            if (Status != null && !Status.IsStatusReady)
                result = MudBlazor.Severity.Error;
            else
                result = Status != null && Status.ItemCount > 0 ? MudBlazor.Severity.Success : MudBlazor.Severity.Info;
            return result;
        }

        protected string Message()
        {
            if (Status == null) return string.Empty;

            string Result = "Kiosk ";

            if (!Status.IsStatusReady)
            {
                Result += " not ready";
            }
            else
            {
                // Example: ItemCount 3 gives "Kiosk " + CustomerName + " Items: 3 " and then the
                // caption. ItemCount 0 shows PortalState before the customer name instead of the
                // count.
                if (Status.ItemCount > 0)
                    Result += $"{Status.CustomerName} Items: {Status.ItemCount} ";
                else
                    Result += $"{Status.PortalState} {Status.CustomerName} ";

                Result += $"{Status.StatusTimeCaption}";
            }

            return Result;
        }

        protected Variant Variant()
        {
            if (Status == null)
                return MudBlazor.Variant.Filled;

            // Outlined only for a ready kiosk with zero items, which pairs with the Info severity.
            // A ready kiosk with items stays filled alongside Success.
            if (Status.IsStatusReady  && Status.ItemCount == 0)
                return MudBlazor.Variant.Outlined;
            else
                return MudBlazor.Variant.Filled;

        }
    }
}
