/*
 * Gives the UI the signed-in user's profile values and their dark-mode preference. Profile values
 * are read from authentication state claims on first request and cached in fields for the life of
 * the instance, so a later change to the claims is not seen. Dark mode is kept in local storage.
 * When nothing is stored yet, the browser is asked through JS interop and its answer is saved.
 * Changes to the preference raise OnChange so subscribers can re-render.
 */
using AdminSite.DataServices.Interfaces;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using Blazored.LocalStorage;
using Microsoft.Extensions.Configuration;
using System.Security.Claims;

namespace AdminSite.Services;

public class UserService : IUserService
{
    private readonly AuthenticationStateProvider _authenticationStateProvider;
    private readonly IJSRuntime _jsRuntime;
    private readonly ILocalStorageService _localStorage;
    private string _sub;
    private string? _email;
    string? _nickname;
    string? _gravatarUrl;

    public UserService(
        AuthenticationStateProvider authenticationStateProvider, 
        IJSRuntime jsRuntime, 
        ILocalStorageService localStorage
        )
    {
        _authenticationStateProvider = authenticationStateProvider;
        _jsRuntime = jsRuntime;
        _localStorage = localStorage;
    }

    public event Action? OnChange;

    public async Task<IEnumerable<Claim>> GetUserClaimsAsync()
    {
        var authState = await _authenticationStateProvider.GetAuthenticationStateAsync();
        return authState.User.Claims;
    }

    public async Task<string?> GetEmailAsync()
    {
        // Reads the claim of type name; a missing claim is cached as an empty string, so the
        // lookup runs only once.
        if (_email != null) return _email;
        var authState = await _authenticationStateProvider.GetAuthenticationStateAsync();
        var claim = authState.User.Claims.FirstOrDefault(c => c.Type == "name");
        _email = claim?.Value;
        if (_email == null) _email = string.Empty;
        return _email;
    }

    public async Task<string?> GetSubAsync()
    {
        // Same caching as the other getters: the subject claim value, or an empty string when it
        // is absent.
        if (_sub != null) return _sub;
        var authState = await _authenticationStateProvider.GetAuthenticationStateAsync();
        var claim = authState.User.Claims.FirstOrDefault(c => c.Type == "sub");
        _sub = claim?.Value;
        if (_sub == null) _sub = string.Empty;
        return _sub;
    }
    public async Task<string?> GetGravatarUrl()
    {
        // A missing picture claim falls back to a fixed identicon avatar address rather than an
        // empty string.
        if (_gravatarUrl != null) return _gravatarUrl;
        var authState = await _authenticationStateProvider.GetAuthenticationStateAsync();
        var claim = authState.User.Claims.FirstOrDefault(c => c.Type == "picture");
        _gravatarUrl = claim?.Value;
        _gravatarUrl ??= "https://www.gravatar.com/avatar/?d=identicon";
        return _gravatarUrl;
    }

    public async Task<string?> GetNicknameAsync()
    {
        if (_nickname != null) return _nickname;
        var authState = await _authenticationStateProvider.GetAuthenticationStateAsync();
        var claim = authState.User.Claims.FirstOrDefault(c => c.Type == "nickname");
        _nickname = claim?.Value;
        if (_nickname == null) _nickname = string.Empty;
        return _nickname;
    }

    public async Task<bool> GetIsDarkModeAsync()
    {
        bool? isDarkMode = await _localStorage.GetItemAsync<bool?>("isDarkMode");
        if (isDarkMode != null)
        {
            return isDarkMode.Value;
        }
        else
        {
            // getPreferredTheme must be a JS function on the page; its answer is stored so later
            // reads come from local storage.
            isDarkMode = await _jsRuntime.InvokeAsync<bool>("getPreferredTheme");
            // Saving here also raises OnChange on the first read.
            await SetDarkModePreference(isDarkMode.Value);
            return isDarkMode.Value;
        }
    }

    public async Task ToggleDarkMode()
    {
        // If nothing is stored yet, this call first saves the browser preference. Example: a
        // stored true leads to false being written.
        var isDarkMode = await GetIsDarkModeAsync();
        await SetDarkModePreference(!isDarkMode);
        // Subscribers have already been notified by SetDarkModePreference and are notified again
        // here.
        NotifyStateChanged();
    }

    public async Task SetDarkModePreference(bool isDarkMode)
    {
        await _localStorage.SetItemAsync("isDarkMode", isDarkMode);
        NotifyStateChanged();
    }

    /// <summary>
    /// Does nothing when no handler is attached.
    /// </summary>
    private void NotifyStateChanged() => OnChange?.Invoke();
}
