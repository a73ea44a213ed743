/*
 * Loads the profile from LinenHubClient once on initialization, shows a spinner until it arrives,
 * and then renders a card with name, email, mobile and notification fields. Field edits are
 * written straight into the loaded response object, the notification choices into a separate
 * selection list, and the form's validity into a flag. The EditActions child is bound to the
 * page's edit-mode flag. Its Save button calls SaveChanges, which builds an update request from
 * those fields and selections, sends it through the base class's API error handling, and then
 * leaves edit mode.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using AdminSite.Components;
using AdminSite.Features.Profile.Components;
using Common.Contracts.Notifications;

namespace AdminSite.Features.Profile;

[Authorize(Roles = "Hotel")]
[Authorize(Roles = "Admin")]
[Route("/profile")]
public class Profile : Models.LinenHubComponentBase
{
    /// <summary>
    /// Drives every editable field's Disabled value and the EditActions buttons; it is set through
    /// EditActions' EditModeChanged and reset to false by SaveChanges.
    /// </summary>
    private bool _editMode = false;
    /// <summary>
    /// Mirrors MudForm's IsValid through IsValidChanged; it starts false, so SaveChanges refuses to
    /// send until the form has reported itself valid.
    /// </summary>
    private bool _formIsValid = false;
    /// <summary>
    /// Stays null until OnInitializedAsync stores the response; BuildRenderTree and SaveChanges
    /// both check for null first. The text fields' ValueChanged handlers write edits into this
    /// object in place.
    /// </summary>
    Common.Contracts.Profile.Get.GetProfileResponse? _user = null;
    /// <summary>
    /// Starts as an empty list so the multi-select has a value before the profile loads; it is then
    /// replaced from the profile and again by each ValuesChanged.
    /// </summary>
    private IEnumerable<ListNotificationResponse> _selectedNotifications = new List<ListNotificationResponse>();

    /// <summary>
    /// If the profile call throws, the catch shows the error; _user stays null, so the page keeps
    /// showing the spinner.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            #pragma warning disable CS8601 // Possible null reference assignment.
            _user = await LinenHubClient.Profile.Get();
            #pragma warning restore CS8601 // Possible null reference assignment.
            // Seeds the selection from the loaded profile so the multi-select opens with the
            // user's current notifications.
            _selectedNotifications = _user.Notifications;
               
        }
        catch (Exception e)
        {
            ShowDefaultError(e.Message);
        }
        
    }

    async Task SaveChanges()
    {
        // With no loaded profile or an invalid form, nothing is sent and the page just leaves edit
        // mode.
        if (_user is null || !_formIsValid)
        {
            _editMode = false;
            return;
        }

        // The request is built from _user because the bound text fields have already written the
        // edits there, and Email goes out as loaded because its field is always disabled.
        // NotificationIds keeps only the ids, e.g. selections with ids 3 and 7 become the list [3,
        // 7].
        Common.Contracts.Profile.Update.UpdateProfileRequest req = new()
        {
            Email = _user.Email,
            FirstName = _user.FirstName,
            LastName = _user.LastName,
            Mobile = _user.Mobile,
            NotificationIds = _selectedNotifications.Select(x => x.Id).ToList()
        };

        // The update task is started here and handed to the base-class helper. A non-null result
        // counts as success and shows the snackbar; a null one adds nothing further here.
        var result = await ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.Profile.Update(req));
        if(result is not null)
        {
            AddSnackbar("Profile Updated Successfully");
        }
        
        // Edit mode is left after every attempt that reaches the API, successful or not, and the
        // new false value reaches EditActions on the next render.
        _editMode = false;
    }

    /// <summary>
    /// Supplies results to the multi-select: the typed text becomes SearchString, and the token
    /// lets the component cancel a stale request. A null Data becomes an empty list, so the
    /// component gets a sequence rather than null.
    /// </summary>
    private async Task<IEnumerable<ListNotificationResponse>> SearchNotifications(string value, CancellationToken token)
    {
        var result = await LinenHubClient.Notifications.List(new() { SearchString = value }, token);
        return result.Data?.ToList() ?? new List<ListNotificationResponse>();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every field below reads from _user, so the spinner replaces the whole page until the
        // profile is loaded.
        if (_user is null)
        {
            builder.OpenComponent<MudProgressCircular>(0);
            builder.AddComponentParameter(1, "Color", Color.Default);
            builder.AddComponentParameter(2, "Indeterminate", true);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(3);
        builder.AddComponentParameter(4, "Typo", Typo.h5);
        builder.AddComponentParameter(5, "Color", Color.Primary);
        builder.AddComponentParameter(6, "Class", "mb-4");
        // The title joins first and last name with a space, e.g. FirstName "A" and LastName "B"
        // render as "A B". Because it reads _user on each render, it follows edits made in the
        // fields.
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(8, _user.FirstName);
            title.AddContent(9, " ");
            title.AddContent(10, _user.LastName);
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTabs>(12);
        builder.AddComponentParameter(13, "Elevation", 25);
        builder.AddComponentParameter(14, "Color", Color.Transparent);
        builder.AddComponentParameter(15, "Rounded", true);
        builder.AddComponentParameter(16, "PanelClass", "mt-6");
        builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<MudTabPanel>(18);
            tabs.AddComponentParameter(19, "Text", "General");
            tabs.AddComponentParameter(20, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<MudItem>(21);
                panel.AddComponentParameter(22, "xs", 12);
                panel.AddComponentParameter(23, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudCard>(24);
                    item.AddComponentParameter(25, "Elevation", 25);
                    item.AddComponentParameter(26, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<MudCardHeader>(27);
                        card.AddComponentParameter(28, "CardHeaderContent", (RenderFragment)(header =>
                        {
                            header.OpenComponent<MudText>(29);
                            header.AddComponentParameter(30, "ChildContent", (RenderFragment)(headerText =>
                            {
                                headerText.AddContent(31, "User Details");
                            }));
                            header.CloseComponent();
                        }));
                        card.CloseComponent();

                        card.OpenComponent<MudCardContent>(33);
                        card.AddComponentParameter(34, "ChildContent", (RenderFragment)(content =>
                        {
                            content.OpenComponent<MudForm>(35);
                            // Two-way binding of the form's validity: MudForm reports changes
                            // through IsValidChanged, which sets _formIsValid and in turn enables
                            // or disables Save in EditActions.
                            content.AddComponentParameter(36, "IsValid", _formIsValid);
                            content.AddComponentParameter(37, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => _formIsValid = value));
                            content.AddComponentParameter(38, "ChildContent", (RenderFragment)(form =>
                            {
                                form.OpenComponent<MudGrid>(39);
                                form.AddComponentParameter(40, "ChildContent", (RenderFragment)(grid =>
                                {
                                    grid.OpenComponent<MudItem>(41);
                                    grid.AddComponentParameter(42, "xs", 12);
                                    grid.AddComponentParameter(43, "md", 6);
                                    grid.AddComponentParameter(44, "ChildContent", (RenderFragment)(cell =>
                                    {
                                        cell.OpenComponent<MudTextField<string>>(45);
                                        cell.AddComponentParameter(46, "Required", true);
                                        cell.AddComponentParameter(47, "RequiredError", "First name is required!");
                                        // Editable fields are disabled unless the page is in edit
                                        // mode. Each ValueChanged handler assigns straight into
                                        // _user, so no separate draft copy exists.
                                        cell.AddComponentParameter(48, "Disabled", !_editMode);
                                        cell.AddComponentParameter(49, "Label", "First Name");
                                        cell.AddComponentParameter(50, "Variant", Variant.Outlined);
                                        cell.AddComponentParameter(51, "Value", _user.FirstName);
                                        cell.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _user.FirstName = value));
                                        cell.CloseComponent();
                                    }));
                                    grid.CloseComponent();

                                    grid.OpenComponent<MudItem>(54);
                                    grid.AddComponentParameter(55, "xs", 12);
                                    grid.AddComponentParameter(56, "md", 6);
                                    grid.AddComponentParameter(57, "ChildContent", (RenderFragment)(cell =>
                                    {
                                        cell.OpenComponent<MudTextField<string>>(58);
                                        cell.AddComponentParameter(59, "Required", true);
                                        cell.AddComponentParameter(60, "RequiredError", "Last name is required!");
                                        cell.AddComponentParameter(61, "Disabled", !_editMode);
                                        cell.AddComponentParameter(62, "Label", "Surname");
                                        cell.AddComponentParameter(63, "Variant", Variant.Outlined);
                                        cell.AddComponentParameter(64, "Value", _user.LastName);
                                        cell.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _user.LastName = value));
                                        cell.CloseComponent();
                                    }));
                                    grid.CloseComponent();

                                    grid.OpenComponent<MudItem>(67);
                                    grid.AddComponentParameter(68, "xs", 12);
                                    grid.AddComponentParameter(69, "md", 6);
                                    grid.AddComponentParameter(70, "ChildContent", (RenderFragment)(cell =>
                                    {
                                        cell.OpenComponent<MudTextField<string>>(71);
                                        cell.AddComponentParameter(72, "Required", true);
                                        cell.AddComponentParameter(73, "RequiredError", "Email is required!");
                                        // Email is disabled regardless of edit mode, so typing
                                        // never reaches its ValueChanged handler, and SaveChanges
                                        // resends the loaded address.
                                        cell.AddComponentParameter(74, "Disabled", true);
                                        cell.AddComponentParameter(75, "Label", "Email");
                                        cell.AddComponentParameter(76, "Variant", Variant.Outlined);
                                        cell.AddComponentParameter(77, "Value", _user.Email);
                                        cell.AddComponentParameter(78, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _user.Email = value));
                                        cell.CloseComponent();
                                    }));
                                    grid.CloseComponent();

                                    grid.OpenComponent<MudItem>(80);
                                    grid.AddComponentParameter(81, "xs", 12);
                                    grid.AddComponentParameter(82, "md", 6);
                                    grid.AddComponentParameter(83, "ChildContent", (RenderFragment)(cell =>
                                    {
                                        cell.OpenComponent<MudTextField<string>>(84);
                                        cell.AddComponentParameter(85, "Required", true);
                                        cell.AddComponentParameter(86, "RequiredError", "Mobile number is required!");
                                        cell.AddComponentParameter(87, "Disabled", !_editMode);
                                        cell.AddComponentParameter(88, "Label", "Mobile Phone");
                                        cell.AddComponentParameter(89, "Variant", Variant.Outlined);
                                        // Immediate makes the field update its value and validate
                                        // as the user types instead of on blur. The validator's
                                        // returned message is what MudForm displays and weighs
                                        // into IsValid.
                                        cell.AddComponentParameter(90, "Immediate", true);
                                        cell.AddComponentParameter(91, "Validation", new Func<string, string>(Common.Contracts.Profile.Validator.ValidateMobile));
                                        cell.AddComponentParameter(92, "Value", _user.Mobile);
                                        cell.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _user.Mobile = value));
                                        cell.CloseComponent();
                                    }));
                                    grid.CloseComponent();

                                    grid.OpenComponent<MudItem>(95);
                                    grid.AddComponentParameter(96, "xs", 12);
                                    grid.AddComponentParameter(97, "md", 6);
                                    grid.AddComponentParameter(98, "ChildContent", (RenderFragment)(cell =>
                                    {
                                        cell.OpenComponent<MultiSelectAutoComplete<ListNotificationResponse>>(99);
                                        // Items without a Name display as an empty string;
                                        // GetIdFunc hands the component each item's Id.
                                        cell.AddComponentParameter(100, "ToStringFunc", new Func<ListNotificationResponse, string>(x => x.Name ?? string.Empty));
                                        cell.AddComponentParameter(101, "GetIdFunc", new Func<ListNotificationResponse, object>(x => x.Id));
                                        cell.AddComponentParameter(102, "Disabled", !_editMode);
                                        cell.AddComponentParameter(103, "Label", "Enabled Notifications");
                                        cell.AddComponentParameter(104, "SearchFuncWithCancel", new Func<string, CancellationToken, Task<IEnumerable<ListNotificationResponse>>>(SearchNotifications));
                                        // Two-way binding of the selection: ValuesChanged replaces
                                        // _selectedNotifications, which SaveChanges later reduces
                                        // to ids.
                                        cell.AddComponentParameter(105, "Values", _selectedNotifications);
                                        cell.AddComponentParameter(106, "ValuesChanged", EventCallback.Factory.Create<IEnumerable<ListNotificationResponse>>(this, value => _selectedNotifications = value));
                                        cell.CloseComponent();
                                    }));
                                    grid.CloseComponent();
                                }));
                                form.CloseComponent();
                            }));
                            content.CloseComponent();
                        }));
                        card.CloseComponent();

                        card.OpenComponent<MudCardActions>(108);
                        card.AddComponentParameter(109, "Class", "d-flex justify-end");
                        card.AddComponentParameter(110, "ChildContent", (RenderFragment)(actions =>
                        {
                            // EditActions flips its own EditMode and reports it through
                            // EditModeChanged, which updates _editMode and enables the fields. Its
                            // Save button calls SaveChanges, which resets _editMode itself, and
                            // that value flows back as the EditMode parameter on the next render.
                            actions.OpenComponent<EditActions>(111);
                            actions.AddComponentParameter(112, "IsFormValid", _formIsValid);
                            actions.AddComponentParameter(113, "OnSave", EventCallback.Factory.Create(this, SaveChanges));
                            actions.AddComponentParameter(114, "EditMode", _editMode);
                            actions.AddComponentParameter(115, "EditModeChanged", EventCallback.Factory.Create<bool>(this, value => _editMode = value));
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
    }
}
