/*
 * Waits for the cascaded authentication state and, when there is no identity or it is not
 * authenticated, sends the browser to the Login page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace AdminSite.Components
{
    /// <summary>
    /// Redirects to login page if user not currently logged in.
    /// </summary>
    [Authorize]
    public class RedirectToLogin : ComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; }

        [CascadingParameter]
        public required Task<AuthenticationState> AuthenticationStateTask { get; set; }

        protected override async Task OnInitializedAsync()
        {
            var authState = await AuthenticationStateTask;
            if (authState?.User?.Identity == null || !authState.User.Identity.IsAuthenticated)
            {
                // forceLoad true makes a full page request instead of client-side routing.
                Navigation.NavigateTo("Login", true);
            }
        }
    }
}
