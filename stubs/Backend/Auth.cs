// Stand-in for the sign-in service (the OpenID Connect provider that the app's Auth0 settings point at):
// discovery, keys, an e-mail-only sign-in page for the seed admin users, the code + PKCE token exchange,
// userinfo and logout. Tokens are RS256 JWTs signed with a key made at start.
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace Backend;

public static class Auth
{
    public const string RegionsClaim = "https://rennedex.io/allowedRegions";
    const string SessionCookie = "signin-session";

    static readonly RsaSecurityKey Key = new(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };
    static readonly ConcurrentDictionary<string, Grant> Codes = new();
    static readonly ConcurrentDictionary<string, string> Sessions = new();

    record Grant(string Email, string RedirectUri, string Challenge, string Scope, string? Nonce, DateTime Expires);

    static string ClientId(IConfiguration config) => config["SignIn:ClientId"] ?? "adminsite";

    static string Audience(IConfiguration config) => config["SignIn:Audience"] ?? "https://linenhub.local/api";

    static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    public static void Map(WebApplication app)
    {
        var config = app.Configuration;
        var origins = config.GetSection("AppOrigins").Get<string[]>() ?? [];

        app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
        {
            var issuer = Issuer(request);
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["authorization_endpoint"] = issuer + "/authorize",
                ["token_endpoint"] = issuer + "/oauth/token",
                ["userinfo_endpoint"] = issuer + "/userinfo",
                ["jwks_uri"] = issuer + "/.well-known/jwks.json",
                ["end_session_endpoint"] = issuer + "/v2/logout",
                ["response_types_supported"] = new[] { "code" },
                ["response_modes_supported"] = new[] { "query" },
                ["grant_types_supported"] = new[] { "authorization_code" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                ["code_challenge_methods_supported"] = new[] { "S256" },
                ["token_endpoint_auth_methods_supported"] = new[] { "none" },
                ["scopes_supported"] = new[] { "openid", "profile", "email" },
                ["claims_supported"] = new[] { "sub", "name", "email", "nickname", "picture", "role", RegionsClaim },
            });
        });

        app.MapGet("/.well-known/jwks.json", () =>
        {
            var rsa = Key.Rsa.ExportParameters(false);
            return Results.Json(new
            {
                keys = new[]
                {
                    new { kty = "RSA", use = "sig", alg = "RS256", kid = Key.KeyId, n = Base64UrlEncoder.Encode(rsa.Modulus), e = Base64UrlEncoder.Encode(rsa.Exponent) },
                },
            });
        });

        app.MapGet("/authorize", (HttpContext context, Store store) =>
        {
            var q = context.Request.Query;
            var fields = new[] { "client_id", "redirect_uri", "response_type", "scope", "state", "code_challenge", "code_challenge_method", "nonce" }
                .ToDictionary(k => k, k => string.IsNullOrEmpty(q[k]) ? null : (string?)q[k].ToString());
            if (Refusal(fields, config, origins) is { } refusal)
            {
                return Results.BadRequest(refusal);
            }
            // A silent sign-in (prompt=none) answers at once: a code for the signed-in session, or
            // login_required.
            if (q["prompt"] == "none")
            {
                var email = context.Request.Cookies[SessionCookie] is { } session && Sessions.TryGetValue(session, out var e) ? e : null;
                return email is not null && Find(store, email) is not null
                    ? Results.Redirect(IssueCode(fields, email))
                    : Results.Redirect(Append(fields["redirect_uri"]!, ("error", "login_required"), ("state", fields["state"])));
            }
            return Results.Content(Page(fields, null), "text/html");
        });

        // The sign-in form asks only for an e-mail and signs in any enabled admin web user whose
        // address matches, with no password asked. Auth0's login page, unlike this stub, asks for
        // credentials before it issues a code.
        app.MapPost("/authorize", async (HttpContext context, Store store) =>
        {
            var form = await context.Request.ReadFormAsync();
            var fields = new[] { "client_id", "redirect_uri", "response_type", "scope", "state", "code_challenge", "code_challenge_method", "nonce" }
                .ToDictionary(k => k, k => string.IsNullOrEmpty(form[k]) ? null : (string?)form[k].ToString());
            if (Refusal(fields, config, origins) is { } refusal)
            {
                return Results.BadRequest(refusal);
            }
            var email = form["email"].ToString().Trim();
            User? user;
            lock (store) user = Find(store, email);
            if (user is null)
            {
                return Results.Content(Page(fields, "Unknown user"), "text/html");
            }
            var session = Guid.NewGuid().ToString("N");
            Sessions[session] = user.Email!;
            context.Response.Cookies.Append(SessionCookie, session, new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Lax });
            return Results.Redirect(IssueCode(fields, user.Email!));
        });

        app.MapPost("/oauth/token", async (HttpContext context, Store store) =>
        {
            var form = await context.Request.ReadFormAsync();
            // Only the authorization_code grant is accepted here. Auth0's token endpoint also
            // takes other grants, such as refresh_token and client_credentials, which get
            // unsupported_grant_type from this stub.
            if (form["grant_type"] != "authorization_code")
            {
                return TokenError("unsupported_grant_type", "only authorization_code is supported");
            }
            if (!Codes.TryRemove(form["code"].ToString(), out var grant) || grant.Expires < DateTime.UtcNow)
            {
                return TokenError("invalid_grant", "unknown or expired code");
            }
            if (form["client_id"] != ClientId(config) || form["redirect_uri"] != grant.RedirectUri)
            {
                return TokenError("invalid_grant", "client_id or redirect_uri does not match the authorization request");
            }
            var verifier = form["code_verifier"].ToString();
            if (Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) != grant.Challenge)
            {
                return TokenError("invalid_grant", "code_verifier does not match code_challenge");
            }
            var issuer = Issuer(context.Request);
            lock (store)
            {
                var user = Find(store, grant.Email);
                if (user is null)
                {
                    return TokenError("invalid_grant", "the user can no longer sign in");
                }
                // The response never carries a refresh_token, even when the granted scope includes
                // offline_access. Auth0 returns one for that scope when the API allows offline
                // access.
                return Results.Json(new Dictionary<string, object>
                {
                    ["access_token"] = AccessToken(store, user, issuer, Audience(config), ClientId(config), grant.Scope),
                    ["id_token"] = IdToken(user, issuer, ClientId(config), grant.Nonce),
                    ["token_type"] = "Bearer",
                    ["expires_in"] = 3600,
                    ["scope"] = grant.Scope,
                });
            }
        });

        app.MapGet("/userinfo", (HttpContext context, Store store) =>
        {
            lock (store)
            {
                var user = Caller(context, store);
                if (user is null)
                {
                    return Results.Unauthorized();
                }
                var claims = Profile(user);
                claims["sub"] = user.AuthId!;
                return Results.Json(claims);
            }
        });

        app.MapGet("/v2/logout", (HttpContext context) =>
        {
            if (context.Request.Cookies[SessionCookie] is { } session)
            {
                Sessions.TryRemove(session, out _);
                context.Response.Cookies.Delete(SessionCookie);
            }
            var q = context.Request.Query;
            var target = q["post_logout_redirect_uri"].FirstOrDefault() ?? q["returnTo"].FirstOrDefault();
            if (string.IsNullOrEmpty(target))
            {
                return Results.Content("Signed out.", "text/plain");
            }
            return Allowed(target, origins)
                ? Results.Redirect(Append(target, ("state", q["state"].FirstOrDefault())))
                : Results.BadRequest("post_logout_redirect_uri is not under the app's origin");
        });
    }

    /// <summary>
    /// An access token for a seed user, as the token endpoint would issue it (for tests that call the
    /// API as that user).
    /// </summary>
    public static string IssueAccessToken(IServiceProvider services, string email)
    {
        var config = services.GetRequiredService<IConfiguration>();
        var store = services.GetRequiredService<Store>();
        lock (store)
        {
            var user = Find(store, email) ?? throw new ArgumentException($"{email} is not a user who can sign in", nameof(email));
            return AccessToken(store, user, Program.DefaultUrl, Audience(config), ClientId(config), "openid profile");
        }
    }

    /// <summary>The signed-in user named by the request's bearer token, or null.</summary>
    public static User? Caller(HttpContext context, Store store)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
        try
        {
            var principal = handler.ValidateToken(header["Bearer ".Length..].Trim(), new TokenValidationParameters
            {
                IssuerSigningKey = Key,
                ValidateIssuer = false,
                ValidAudience = Audience(context.RequestServices.GetRequiredService<IConfiguration>()),
            }, out _);
            var email = principal.FindFirst("email")?.Value ?? principal.FindFirst("name")?.Value;
            return email is null ? null : Find(store, email);
        }
        catch (SecurityTokenException)
        {
            return null;
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>Users who may sign in: enabled admin users with web access and an e-mail.</summary>
    static User? Find(Store store, string email) => store.Users.FirstOrDefault(u =>
        u.Enabled && u.AccessWeb && u.Discriminator == "AdminUser" && u.AuthId is not null
        && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

    static string? Refusal(Dictionary<string, string?> fields, IConfiguration config, string[] origins)
    {
        if (fields["client_id"] != ClientId(config)) return "unknown client_id";
        if (fields["response_type"] != "code") return "response_type must be code";
        if (!Allowed(fields["redirect_uri"], origins)) return "redirect_uri is not under the app's origin";
        if (string.IsNullOrEmpty(fields["code_challenge"]) || fields["code_challenge_method"] != "S256") return "PKCE with S256 is required";
        return null;
    }

    static bool Allowed(string? uri, string[] origins) =>
        Uri.TryCreate(uri, UriKind.Absolute, out var parsed) && origins.Contains(parsed.GetLeftPart(UriPartial.Authority), StringComparer.OrdinalIgnoreCase);

    static string IssueCode(Dictionary<string, string?> fields, string email)
    {
        var code = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
        Codes[code] = new Grant(email, fields["redirect_uri"]!, fields["code_challenge"]!, fields["scope"] ?? "openid", fields["nonce"], DateTime.UtcNow.AddMinutes(5));
        return Append(fields["redirect_uri"]!, ("code", code), ("state", fields["state"]));
    }

    static string Append(string uri, params (string Key, string? Value)[] parameters) =>
        uri + (uri.Contains('?') ? "&" : "?") + string.Join("&", parameters.Where(p => p.Value is not null).Select(p => $"{p.Key}={Uri.EscapeDataString(p.Value!)}"));

    static IResult TokenError(string error, string description) =>
        Results.Json(new { error, error_description = description }, statusCode: 400);

    /// <summary>The profile claims shared by the id token and userinfo.</summary>
    static Dictionary<string, object> Profile(User user)
    {
        var hash = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(user.Email!.ToLowerInvariant())));
        return new Dictionary<string, object>
        {
            ["name"] = user.Email!,
            ["email"] = user.Email!,
            ["nickname"] = user.Email!.Split('@')[0],
            ["picture"] = $"https://www.gravatar.com/avatar/{hash}?d=identicon",
            ["role"] = user.Roles.ToArray(),
            [RegionsClaim] = "[" + string.Join(",", user.AllowedRegionIds) + "]",
        };
    }

    static string IdToken(User user, string issuer, string clientId, string? nonce)
    {
        var payload = Payload(issuer, user.AuthId!, clientId);
        foreach (var (key, value) in Profile(user)) payload[key] = value;
        if (nonce is not null) payload["nonce"] = nonce;
        return Sign(payload);
    }

    static string AccessToken(Store store, User user, string issuer, string audience, string clientId, string scope)
    {
        var payload = Payload(issuer, user.AuthId!, audience);
        payload["azp"] = clientId;
        payload["scope"] = scope;
        payload["name"] = user.Email!;
        payload["email"] = user.Email!;
        // The union of the permissions of the user's roles; "*" grants everything.
        payload["permissions"] = store.Roles.Where(r => user.Roles.Contains(r.Name)).SelectMany(r => r.Permissions).Distinct().ToArray();
        return Sign(payload);
    }

    static JwtPayload Payload(string issuer, string subject, string audience)
    {
        var now = EpochTime.GetIntDate(DateTime.UtcNow);
        return new JwtPayload
        {
            ["iss"] = issuer,
            ["sub"] = subject,
            ["aud"] = audience,
            ["iat"] = now,
            ["nbf"] = now,
            ["exp"] = now + 3600,
        };
    }

    static string Sign(JwtPayload payload) =>
        new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(new JwtHeader(new SigningCredentials(Key, SecurityAlgorithms.RsaSha256)), payload));

    static string Page(Dictionary<string, string?> fields, string? error)
    {
        var hidden = string.Concat(fields.Where(f => f.Value is not null)
            .Select(f => $"<input type=\"hidden\" name=\"{f.Key}\" value=\"{WebUtility.HtmlEncode(f.Value)}\">"));
        var message = error is null ? "" : $"<p style=\"color:#c00\">{WebUtility.HtmlEncode(error)}</p>";
        return $"""
            <!DOCTYPE html>
            <html><head><meta charset="utf-8"><title>Sign in</title></head>
            <body style="font-family:sans-serif;max-width:24rem;margin:4rem auto">
            <h1>Sign in</h1>{message}
            <form method="post" action="/authorize">{hidden}
            <label>E-mail <input type="email" name="email" autofocus required></label>
            <button type="submit">Sign in</button>
            </form></body></html>
            """;
    }
}
