/*
 * Contract for looking up the current user's identity and profile details and for storing a
 * dark-mode preference; OnChange lets components react when these values change.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace AdminSite.DataServices.Interfaces;

public interface IUserService
{
    event Action OnChange;

    Task<string>                       GetSubAsync();
    Task<IEnumerable<Claim>>           GetUserClaimsAsync();
    Task<string>                       GetEmailAsync();
    Task<bool>                         GetIsDarkModeAsync();
    Task                               SetDarkModePreference(bool isDarkMode);
    Task                               ToggleDarkMode();
    Task<string>                       GetGravatarUrl();
    Task<string>                       GetNicknameAsync();
}
