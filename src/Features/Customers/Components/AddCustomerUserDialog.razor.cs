/*
 * Shows a dialog form that creates a customer user for the CustomerId passed in, and sends it
 * through the LinenHub API client on a valid submit. BuildRenderTree builds the form by hand: an
 * EditForm bound to the user request wraps a MudDialog, and RenderTitle, RenderFields and
 * RenderActions supply its title, fields and buttons. The user request is the shared state. Field
 * callbacks write into it, the render methods read it, and ValidateAccessFields and SubmitAsync
 * both check its Legacy and Web switches. The dialog closes with Ok(true) only when the API
 * returns a response; otherwise an error snackbar appears and the dialog stays open.
 */
using System.Linq.Expressions;
using AdminSite.Models;
using AdminSite.Services;
using Common.Clients.LinenHub;
using Common.Contracts.CustomerUsers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Nextended.Core.Extensions;

namespace AdminSite.Features.Customers.Components
{
    [Authorize]
    public class AddCustomerUserDialog : LinenHubComponentBase
    {
        /// <summary>
        /// Supplied by the enclosing MudBlazor dialog. Cancel and SubmitAsync close the dialog
        /// through it, so the component must be opened as a dialog.
        /// </summary>
        [CascadingParameter] public required MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// Copied into the request in OnParametersSet. When it is null, the request carries no
        /// customer.
        /// </summary>
        [Parameter] public int? CustomerId { get; set; }
        [Inject] public required ILinenHubApiClient lhClient { get; set; }
        [Inject] public required IRegionService RegionService { get; set; }
        [Inject] public required NavigationManager navManager { get; set; }
        [Inject] public required ISnackbar snackbarService { get; set; }
        [Inject] public required AuthenticationStateProvider authenticationStateProvider { get; set; }

        private const string DialogIcon = Icons.Material.Filled.VerifiedUser;

        /// <summary>
        /// This request is the EditForm model. Every field callback writes straight into it, and it
        /// is the object sent to the API, so its values survive a failed submit.
        /// </summary>
        CreateCustomerUserRequest user = new CreateCustomerUserRequest();
        string validationErrorMessage = string.Empty;

        /// <summary>
        /// Runs before the first render and again each time the parent sets parameters, reapplying
        /// Enabled, CustomerId and the Legacy switch default to the same request object.
        /// </summary>
        protected override void OnParametersSet()
        {
            user.Enabled = true;
            user.CustomerId = CustomerId;
            //Preselect for now
            user.AccessLH = true;
        }

        /// <summary>
        /// Sets validationErrorMessage as a side effect. RenderFields calls it before it shows the
        /// red message, and the action buttons call it again, so both follow the current switches.
        /// </summary>
        private bool ValidateAccessFields()
        {
            // Null counts as off here, so AccessLH null with AccessWeb false fails the same way as
            // both being false.
            if (user.AccessLH != true && user.AccessWeb != true)
            {
                validationErrorMessage = "User is required to be either Legacy user or Customer Web user or both";
                return false;
            }
            else
            {
                validationErrorMessage = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// Checks the access rules again, because the disabled Submit button only reflects the last
        /// render. Validation failures and API failures both end in the error snackbar and leave the
        /// dialog open with the entered values; only a created user closes it with Ok(true).
        /// </summary>
        private async Task SubmitAsync()
        {
            try
            {
                // Turns unset switches into false so the checks below compare plain values. For
                // example, AccessLH null with AccessWeb true becomes false and true, passes the
                // first check, and then needs an Email.
                user.AccessLH = user.AccessLH ?? false;
                user.AccessWeb = user.AccessWeb ?? false;

                if (user.AccessLH == false && user.AccessWeb == false)
                    throw new Exception("User is required to be either Legacy user or Customer Web user or both");

                // These are the same rules the conditional fields show in the form: a Legacy user
                // needs an Access Code and a Web user needs an Email. Each exception jumps to the
                // catch, and its message ends up in the snackbar.
                if (user.AccessLH == true && user.AccessCode.IsNullOrEmpty())
                    throw new Exception("AccessCode is required for LH users");

                if (user.AccessWeb == true && user.Email.IsNullOrEmpty())
                    throw new Exception("Email is required for Web users");

                string response = await ExecuteTaskWithApiErrorHandlingAsync(
                    lhClient.CustomerUsers.Create(user));
                // A null response is treated as failure with no message here, so only a non-null
                // response shows the success toast and closes the dialog.
                if (response != null)
                {
                    snackbarService.Add("User Successfully Added", Severity.Success);
                    MudDialog.Close(DialogResult.Ok(true));
                }
            }
            catch (Exception ex)
            {
                // The error toast stays visible for 10000 ms, ten seconds, because it carries the
                // validation or API message.
                snackbarService.Add("User Failed to Add. Error - " + ex.Message, Severity.Error, config => { config.VisibleStateDuration = 10000; });
            }
        }

        private void Cancel()
        {
            MudDialog.Cancel();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The user field is assigned at its declaration, so this guard only ends the render
            // early if it has been set to null.
            if (user == null)
                return;

            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", user);
            // EditForm calls SubmitAsync only after its validators, here the
            // DataAnnotationsValidator below, report the model as valid.
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitAsync));
            // ChildContent receives the form's EditContext. It is passed on to RenderActions so
            // that the Submit button validates against the same context as the form.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                // Registers data annotations validation of the model with the EditContext. Both
                // the form submit and context.Validate in RenderActions rely on it.
                formBuilder.OpenComponent<DataAnnotationsValidator>(0);
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<MudBlazor.MudDialog>(1);
                formBuilder.AddAttribute(2, "TitleContent", (RenderFragment)RenderTitle);
                formBuilder.AddAttribute(3, "DialogContent", (RenderFragment)RenderFields);
                formBuilder.AddAttribute(4, "DialogActions", (RenderFragment)(actionsBuilder => RenderActions(actionsBuilder, context)));
                formBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderTitle(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.OpenComponent<MudIcon>(0);
                textBuilder.AddAttribute(1, "Icon", DialogIcon);
                textBuilder.AddAttribute(2, "Class", "mr-3 mb-n1");
                textBuilder.CloseComponent();
                textBuilder.AddContent(3, "New Customer User");
            }));
            builder.CloseComponent();
        }

        private void RenderFields(RenderTreeBuilder builder)
        {
            // Sequence numbers run through the whole method, including the conditional blocks, so
            // the renderer can match each field between renders when the Email or Access Code
            // field appears or disappears.
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddAttribute(1, "For", (Expression<Func<string>>)(() => user.FirstName));
            builder.AddAttribute(2, "Label", "First Name");
            builder.AddAttribute(3, "Required", true);
            // Immediate pushes each keystroke into the request, so the next render sees the
            // current value.
            builder.AddAttribute(4, "Immediate", true);
            builder.AddAttribute(5, "Value", user.FirstName);
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { user.FirstName = value; }));
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(7);
            builder.AddAttribute(8, "For", (Expression<Func<string>>)(() => user.Surname));
            builder.AddAttribute(9, "Label", "Last Name");
            builder.AddAttribute(10, "Required", true);
            builder.AddAttribute(11, "Immediate", true);
            builder.AddAttribute(12, "Value", user.Surname);
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { user.Surname = value; }));
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(14);
            builder.AddAttribute(15, "For", (Expression<Func<string>>)(() => user.Mobile));
            builder.AddAttribute(16, "Immediate", true);
            builder.AddAttribute(17, "Label", "Mobile");
            builder.AddAttribute(18, "Value", user.Mobile);
            builder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { user.Mobile = value; }));
            builder.CloseComponent();

            // The switches are bool? because the request fields are nullable. A switch change
            // writes into the request, and the callback then rerenders the component, which adds
            // or removes the dependent field below.
            builder.OpenComponent<MudSwitch<bool?>>(20);
            builder.AddAttribute(21, "For", (Expression<Func<bool?>>)(() => user.AccessLH));
            builder.AddAttribute(22, "Label", "Legacy User");
            builder.AddAttribute(23, "Color", Color.Warning);
            builder.AddAttribute(24, "Value", user.AccessLH);
            builder.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => { user.AccessLH = value; }));
            builder.CloseComponent();

            builder.OpenComponent<MudSwitch<bool?>>(26);
            builder.AddAttribute(27, "For", (Expression<Func<bool?>>)(() => user.AccessWeb));
            builder.AddAttribute(28, "Label", "Customer Web User");
            builder.AddAttribute(29, "Color", Color.Warning);
            builder.AddAttribute(30, "Value", user.AccessWeb);
            builder.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => { user.AccessWeb = value; }));
            builder.CloseComponent();

            // The Email field exists only while the Web switch is on, so its Required flag is
            // always true when it is shown. Turning the switch off removes the field but leaves
            // any typed Email in the request.
            if (user.AccessWeb == true)
            {
                builder.OpenComponent<MudTextField<string>>(32);
                builder.AddAttribute(33, "Required", user.AccessWeb == true);
                builder.AddAttribute(34, "RequiredError", "Email is required!");
                builder.AddAttribute(35, "For", (Expression<Func<string>>)(() => user.Email));
                builder.AddAttribute(36, "Label", "Email");
                builder.AddAttribute(37, "Value", user.Email);
                builder.AddAttribute(38, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { user.Email = value; }));
                builder.CloseComponent();
            }

            // The Legacy switch and the Access Code field follow the same pattern: the field
            // appears, and is required, only while the switch is on.
            if (user.AccessLH == true)
            {
                builder.OpenComponent<MudTextField<string>>(39);
                builder.AddAttribute(40, "Required", user.AccessLH == true);
                builder.AddAttribute(41, "RequiredError", "Access Code is required!");
                builder.AddAttribute(42, "For", (Expression<Func<string>>)(() => user.AccessCode));
                builder.AddAttribute(43, "Label", "Access Code");
                builder.AddAttribute(44, "Value", user.AccessCode);
                builder.AddAttribute(45, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { user.AccessCode = value; }));
                builder.CloseComponent();
            }

            // Runs the access check on every render, which also refreshes validationErrorMessage.
            // The red text appears as soon as both switches are off and disappears when either is
            // turned on.
            if (!ValidateAccessFields())
            {
                builder.OpenComponent<MudText>(46);
                builder.AddAttribute(47, "Color", Color.Error);
                builder.AddAttribute(48, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, validationErrorMessage)));
                builder.CloseComponent();
            }
        }

        private void RenderActions(RenderTreeBuilder builder, EditContext context)
        {
            // Cancel closes the dialog through MudDialog.Cancel, so the caller gets a canceled
            // result and no request is sent.
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Variant", Variant.Filled);
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Cancel")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(4);
            builder.AddAttribute(5, "Variant", Variant.Filled);
            builder.AddAttribute(6, "ButtonType", ButtonType.Submit);
            // Submit is enabled only when both the EditContext validation and the access check
            // pass at render time. context.Validate runs the registered validators each time the
            // actions render.
            builder.AddAttribute(7, "Disabled", !context.Validate() || !ValidateAccessFields());
            builder.AddAttribute(8, "Color", Color.Success);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Submit")));
            builder.CloseComponent();
        }
    }
}
