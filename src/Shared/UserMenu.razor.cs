/*
 * Renders the signed-in user's menu: a tooltip wraps a menu whose activator is an avatar image.
 * The menu content shows the avatar again with the nickname and email, a link to the profile page,
 * and a logout button. The render tree is built by hand from nested RenderFragment methods, and
 * each fragment starts its own sequence numbers at zero. The avatar URL, email and nickname are
 * loaded once from the user service during initialization, and the fragments read them on every
 * render. Logout asks for confirmation in a message box before it navigates away.
 */
using AdminSite.DataServices.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using MudBlazor;

namespace AdminSite.Shared;
[Authorize]
public class UserMenu : ComponentBase
{
    [Inject]
    public required IDialogService DialogService { get; set; }
    [Inject]
    public required NavigationManager Nav { get; set; }
    [Inject]
    public required IUserService UserService { get; set; }
    [Parameter]
    public EventCallback<EventArgs> OnSettingClick { get; set; }

    /// <summary>
    /// These fields start empty, so any render before OnInitializedAsync finishes shows blank text
    /// and an empty image source.
    /// </summary>
    private string _gravatarUrl = string.Empty;
    private string _userEmail = string.Empty;
    private string _nickname = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddAttribute(1, "Arrow", true);
        builder.AddAttribute(2, "Text", "User Profile");
        // The tooltip invokes this delegate with its own builder, so BuildMenu can restart its
        // sequence numbers at zero without colliding with the numbers used here.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildMenu);
        builder.CloseComponent();
    }

    private void BuildMenu(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudMenu>(0);
        builder.AddAttribute(1, "AnchorOrigin", Origin.BottomRight);
        builder.AddAttribute(2, "Class", "ma-1");
        builder.AddAttribute(3, "LockScroll", true);
        builder.AddAttribute(4, "TransformOrigin", Origin.TopRight);
        // The avatar is the activator, so clicking it opens the menu content built below.
        builder.AddAttribute(5, "ActivatorContent", (RenderFragment)BuildAvatar);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildMenuContent);
        builder.CloseComponent();
    }

    private void BuildAvatar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAvatar>(0);
        // The lambda reads _gravatarUrl when it runs rather than when it is created, so a later
        // render shows the loaded URL.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(avatar =>
        {
            avatar.OpenComponent<MudImage>(0);
            avatar.AddAttribute(1, "Src", _gravatarUrl);
            avatar.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildMenuContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pb-4");
        builder.AddAttribute(2, "style", "min-width: 260px;margin-bottom:0!important");

        // Sequence numbers here continue from the enclosing div's numbers because they share one
        // builder. They must stay fixed per call site so that diffing between renders matches
        // nodes correctly.
        builder.OpenComponent<MudStack>(3);
        builder.AddAttribute(4, "Row", true);
        builder.AddAttribute(5, "AlignItems", AlignItems.Center);
        builder.AddAttribute(6, "Class", "ma-4");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildUserInfo);
        builder.CloseComponent();

        builder.OpenComponent<MudDivider>(8);
        builder.AddAttribute(9, "Class", "my-2");
        builder.CloseComponent();

        builder.OpenComponent<MudMenuItem>(10);
        builder.AddAttribute(11, "Href", "/profile");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenElement(0, "div");
            item.AddAttribute(1, "class", "d-flex");
            item.OpenComponent<MudIcon>(2);
            item.AddAttribute(3, "Class", "mx-2");
            item.AddAttribute(4, "Icon", Icons.Material.Filled.Person);
            item.CloseComponent();
            item.OpenComponent<MudText>(5);
            item.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Profile")));
            item.CloseComponent();
            item.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "mt-4 mx-4");
        builder.OpenComponent<MudButton>(15);
        builder.AddAttribute(16, "Color", Color.Default);
        builder.AddAttribute(17, "FullWidth", true);
        builder.AddAttribute(18, "StartIcon", Icons.Material.Filled.Logout);
        // Passing this as the receiver makes the component re-render after Logout completes.
        builder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
        builder.AddAttribute(20, "Variant", Variant.Outlined);
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Logout")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildUserInfo(RenderTreeBuilder builder)
    {
        // BuildAvatar writes at sequence 0 into this same builder, so the stack below starts at 1
        // to keep the numbers distinct.
        BuildAvatar(builder);

        builder.OpenComponent<MudStack>(1);
        builder.AddAttribute(2, "Justify", Justify.SpaceBetween);
        builder.AddAttribute(3, "Spacing", 0);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudText>(0);
            stack.AddAttribute(1, "Typo", Typo.body1);
            stack.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, _nickname)));
            stack.CloseComponent();
            stack.OpenComponent<MudText>(3);
            stack.AddAttribute(4, "Typo", Typo.body2);
            stack.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, _userEmail)));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The three awaits run one after another, so each service call starts only when the previous
    /// one has returned.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _gravatarUrl = await UserService.GetGravatarUrl();
        _userEmail =await UserService.GetEmailAsync();
        _nickname = await UserService.GetNicknameAsync();
    }

    private async Task Logout()

    {
        var result = await DialogService.ShowMessageBox(
            "Logout?",
            "Are you sure you want to logout?",
            yesText: "Logout", cancelText: "Cancel");
        // The message box returns a nullable bool, so comparing with true treats both a false and
        // a null result as not confirmed.
        if (result == true)
        {
            // This navigation helper comes from the WebAssembly authentication package and sends
            // the user to the given logout route.
            Nav.NavigateToLogout("/authentication/logout");
        }
    }

}
