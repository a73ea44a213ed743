/*
 * Renders one dense MudAlert summarizing a camera, with AlertSeverity, AlertVariant and Message
 * each reading only the CameraState parameter. A missing or not-ready camera gets a filled Error
 * alert. A ready camera gets an outlined Info alert showing its name and status time caption.
 */
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using System;
using Microsoft.AspNetCore.Components;

namespace AdminSite.Features.Devices.Components.Detail.Status
{
    [Authorize]
    public class CameraStatus : ComponentBase
    {
        [Parameter]
        public Common.Core.Models.CameraStatus? CameraState { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Icon", Icons.Material.Outlined.Videocam);
            builder.AddComponentParameter(2, "Severity", AlertSeverity());
            builder.AddComponentParameter(3, "Variant", AlertVariant());
            builder.AddComponentParameter(4, "Dense", true);
            builder.AddComponentParameter(5, "Class", "my-2");
            // The text goes in as a ChildContent fragment, so Message runs when MudAlert renders
            // its content.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)((contentBuilder) => {
                contentBuilder.AddContent(7, Message());
            }
            ));
            builder.CloseComponent();
        }

        protected Severity AlertSeverity()
        {
            if (CameraState == null) return Severity.Error;

            if (!CameraState.IsStatusReady) return Severity.Error;

            return Severity.Info;
        }

        protected string Message() 
        {
            // A null state still produces the red filled alert, just with no text.
            if (CameraState == null) return string.Empty;

            if (!CameraState.IsStatusReady) return $"{CameraState.Name} not ready";

            return $"{CameraState.Name} {CameraState.StatusTimeCaption}";
        }

        protected Variant AlertVariant()
        {
            if (CameraState == null) return Variant.Filled;

            if (!CameraState.IsStatusReady) return Variant.Filled;

            return Variant.Outlined;

        }
    }
}
