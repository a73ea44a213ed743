// Stand-in for the LinenHub API's people side: admin users, customer users (one user table told apart by
// Discriminator), the caller's profile, roles, permissions and notifications.
using System.Security.Cryptography;
using Common.Contracts.AdminUsers;
using Common.Contracts.AdminUsers.ChangePassword;
using Common.Contracts.Auth.Permissions;
using Common.Contracts.Auth.Roles;
using Common.Contracts.CustomerUsers;
using Common.Contracts.CustomerUsers.ResetPassword;
using Common.Contracts.CustomerUsers.TempCode;
using Common.Contracts.Notifications;
using Common.Contracts.Profile.Get;
using Common.Contracts.Profile.Update;
using Common.Core.Models;

namespace Backend;

public static class ApiUsers
{
    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("/adminusers", (HttpContext c, Store s) => Http.Run(s, () => ListAdminUsers(s, Http.Query<ListAdminUserRequest>(c))));
        api.MapGet("/adminusers/{id}", (HttpContext c, Store s) => Http.Run(s, () => GetAdminUser(s, Http.Query<GetAdminUserRequest>(c))));
        api.MapPost("/adminusers", (CreateAdminUserRequest r, Store s) => Http.Run(s, () => CreateAdminUser(s, r)));
        api.MapPut("/adminusers/{id}", (HttpContext c, UpdateAdminUserRequest r, Store s) => Http.Run(s, () => UpdateAdminUser(s, Http.Route(r, c))));
        api.MapDelete("/adminusers/{id}", (HttpContext c, Store s) => Http.Run(s, () => DeleteAdminUser(s, Http.Query<DeleteAdminUserRequest>(c))));
        api.MapPost("/adminusers/resetpassword", (ResetAdminUserPasswordRequest r, Store s) => Http.Run(s, () => new ResetAdminUserPasswordResponse { Id = ByAuthId(s, r.Id).AuthId! }));

        api.MapGet("/customerusers", (HttpContext c, Store s) => Http.Run(s, () => ListCustomerUsers(s, Http.Query<ListCustomerUsersRequest>(c))));
        api.MapGet("/customerusers/{id}", (HttpContext c, Store s) => Http.Run(s, () => GetCustomerUser(s, Http.Query<GetCustomerUserRequest>(c))));
        // Refit hands a string result over as the raw body, so the new id goes out as plain text.
        api.MapPost("/customerusers", (CreateCustomerUserRequest r, Store s) => Results.Text(Http.Run(s, () => CreateCustomerUser(s, r)).Value));
        api.MapPut("/customerusers/{id}", (HttpContext c, UpdateCustomerUserRequest r, Store s) => Http.Run(s, () => UpdateCustomerUser(s, Http.Route(r, c))));
        api.MapPatch("/customerusers/{id}", (HttpContext c, PatchCustomerUserRequest r, Store s) => Http.Run(s, () => PatchCustomerUser(s, Http.Route(r, c))));
        api.MapPost("/customerusers/resetpassword", (ResetPasswordRequest r, Store s) => Http.Run(s, () => new ResetPasswordResponse { Id = ByAuthId(s, r.Id).AuthId! }));
        api.MapPost("/customerusers/{id}/tempcode", (HttpContext c, CreateTempCodeRequest r, Store s) => Http.Run(s, () => CreateTempCode(s, Http.Route(r, c))));

        api.MapGet("/profile", (HttpContext c, Store s) => Http.Run(s, () => GetProfile(s, c)));
        api.MapPut("/profile", (HttpContext c, UpdateProfileRequest r, Store s) => Http.Run(s, () => UpdateProfile(s, r, c)));

        api.MapGet("/roles", (Store s) => Http.Run(s, () => s.Roles.OrderBy(r => r.Name)
            .Select(r => new ListRolesResponse { Id = r.Id, Name = r.Name, Description = r.Description }).ToList()));
        api.MapGet("/roles/{id}", (HttpContext c, Store s) => Http.Run(s, () => GetRole(s, Http.Query<GetRoleRequest>(c))));
        api.MapPost("/roles", (CreateRoleRequest r, Store s) => Http.Run(s, () => CreateRole(s, r)));
        api.MapPut("/roles/{id}", (HttpContext c, UpdateRoleRequest r, Store s) => Http.Run(s, () => UpdateRole(s, Http.Route(r, c))));
        api.MapPost("/roles/{id}/permissions", (HttpContext c, AssignPermissionsToRoleRequest r, Store s) => Http.Run(s, () => AssignPermissions(s, Http.Route(r, c))));
        api.MapGet("/permissions", (Store s) => Http.Run(s, () => s.Permissions
            .Select(p => new ListPermissionsResponse { Name = p.Name, Description = p.Description }).ToList()));

        api.MapGet("/notifications", (HttpContext c, Store s) => Http.Run(s, () => ListNotifications(s, Http.Query<ListNotificationRequest>(c))));
        api.MapGet("/notifications/{id}", (HttpContext c, Store s) => Http.Run(s, () => GetNotification(s, Http.Query<GetNotificationRequest>(c))));
        api.MapPost("/notifications", (CreateNotificationRequest r, Store s) => Http.Run(s, () => CreateNotification(s, r)));
        api.MapPut("/notifications/{id}", (HttpContext c, UpdateNotificationRequest r, Store s) => Http.Run(s, () => UpdateNotification(s, Http.Route(r, c))));
        api.MapDelete("/notifications/{id}", (HttpContext c, Store s) => Http.Run(s, () => DeleteNotification(s, Http.Query<DeleteNotificationRequest>(c))));
    }

    static User User(Store s, int id) => s.Users.FirstOrDefault(x => x.Id == id) ?? throw ApiError.NotFound("User", id);

    static User ByAuthId(Store s, string authId) =>
        s.Users.FirstOrDefault(x => x.AuthId is not null && x.AuthId == authId) ?? throw ApiError.NotFound("User with AuthId", authId);

    static string? CustomerName(Store s, int? id) => s.Customers.FirstOrDefault(c => c.Id == id)?.Company;

    static string? Clean(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>
    /// The rules the pages check before saving: staff (AccessLH) needs an access code, web access needs an
    /// unused e-mail, and admin web users need regions and roles that exist.
    /// </summary>
    static void CheckUser(Store s, int id, string? firstName, string? surname, string? mobile, bool accessLH, bool accessWeb, string? accessCode,
        string? email, int? customerId, List<int>? regionIds, List<string>? roles)
    {
        var mobileError = Common.Contracts.CustomerUsers.Validator.ValidateMobile(mobile ?? "");
        Http.Check(
            (string.IsNullOrWhiteSpace(firstName), "FirstName", "First name is required"),
            (string.IsNullOrWhiteSpace(surname), "Surname", "Surname is required"),
            (mobileError != "", "Mobile", mobileError),
            (!accessLH && !accessWeb, "AccessLH", "The user needs LinenHub access, web access or both"),
            (accessLH && string.IsNullOrWhiteSpace(accessCode), "AccessCode", "An access code is required for LinenHub users"),
            (accessWeb && (string.IsNullOrWhiteSpace(email) || !email.Contains('@')), "Email", "A valid e-mail is required for web users"),
            (email is not null && s.Users.Any(u => u.Id != id && string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase)), "Email", $"{email} is already used"),
            (customerId is not null && s.Customers.All(c => c.Id != customerId), "CustomerId", $"Customer {customerId} does not exist"),
            (regionIds is not null && accessWeb && regionIds.Count == 0, "AllowedRegionIds", "At least one region is required for web users"),
            (regionIds?.Any(r => s.Regions.All(x => x.Id != r)) == true, "AllowedRegionIds", "Unknown region id"),
            (roles is not null && accessWeb && roles.Count == 0, "Roles", "At least one role is required for web users"),
            (roles?.Any(r => s.Roles.All(x => x.Name != r)) == true, "Roles", "Unknown role"));
    }

    static PagedResponse<ListAdminUserResponse> ListAdminUsers(Store s, ListAdminUserRequest r)
    {
        var search = r.SearchString?.Trim();
        var rows = s.Users.Where(u =>
        {
            var customer = s.Customers.FirstOrDefault(c => c.Id == u.CustomerId);
            return (r.Enabled is null || u.Enabled == r.Enabled)
                && (r.AccessLH is null || u.AccessLH == r.AccessLH)
                && (r.AccessWeb is null || u.AccessWeb == r.AccessWeb)
                && (r.IsStaff is null || (customer?.IsStaff ?? false) == r.IsStaff)
                && (r.RegionId is null || u.AllowedRegionIds.Contains(r.RegionId.Value) || customer?.RegionId == r.RegionId)
                && (string.IsNullOrEmpty(search) || Http.Contains(u.FirstName, search) || Http.Contains(u.Surname, search) || Http.Contains(u.Email, search)
                    || Http.Contains($"{u.FirstName} {u.Surname}", search))
                && (string.IsNullOrEmpty(r.Discriminator) || u.Discriminator == r.Discriminator)
                && (r.ExcludeId is null || u.Id != r.ExcludeId);
        });
        return Http.Page(rows.Select(u => new ListAdminUserResponse
        {
            Id = u.Id,
            FirstName = u.FirstName,
            Surname = u.Surname,
            Email = u.Email,
            AccessLH = u.AccessLH,
            AccessWeb = u.AccessWeb,
            CustomerName = CustomerName(s, u.CustomerId),
        }), null, false, u => u.Id, r.PageNumber, r.PageSize);
    }

    static GetAdminUserResponse GetAdminUser(Store s, GetAdminUserRequest r)
    {
        var u = User(s, r.Id);
        return new GetAdminUserResponse
        {
            Id = u.Id,
            FirstName = u.FirstName,
            Surname = u.Surname,
            Mobile = u.Mobile,
            Email = u.Email,
            AccessCode = u.AccessCode,
            AccessLH = u.AccessLH,
            AccessWeb = u.AccessWeb,
            Enabled = u.Enabled,
            AuthId = u.AuthId,
            Discriminator = u.Discriminator,
            CustomerId = u.CustomerId,
            CustomerName = CustomerName(s, u.CustomerId),
            AllowedRegionIds = u.AllowedRegionIds.Select(x => x.ToString()).ToList(),
            Roles = u.Roles.ToList(),
            Notifications = s.Notifications.Where(n => u.NotificationIds.Contains(n.Id)).Select(Row).ToList(),
        };
    }

    /// <summary>A new user with web access gets an id at the sign-in service (its AuthId).</summary>
    static User Add(Store s, User user)
    {
        user.Id = s.NextId(s.Users, x => x.Id);
        user.AuthId = user.AccessWeb ? $"user|{user.Id}" : null;
        s.Users.Add(user);
        return user;
    }

    static CreateAdminUserResponse CreateAdminUser(Store s, CreateAdminUserRequest r)
    {
        var accessLH = r.AccessLH ?? false;
        var accessWeb = r.AccessWeb ?? false;
        CheckUser(s, 0, r.FirstName, r.Surname, r.Mobile, accessLH, accessWeb, r.AccessCode, Clean(r.Email), r.CustomerId, r.AllowedRegionIds, r.Roles);
        var user = Add(s, new User
        {
            Discriminator = "AdminUser",
            FirstName = r.FirstName!.Trim(),
            Surname = r.Surname!.Trim(),
            Mobile = Clean(r.Mobile),
            Email = Clean(r.Email),
            AccessCode = Clean(r.AccessCode),
            AccessLH = accessLH,
            AccessWeb = accessWeb,
            Enabled = r.Enabled,
            CustomerId = r.CustomerId,
            AllowedRegionIds = r.AllowedRegionIds.Distinct().ToList(),
            Roles = r.Roles.Distinct().ToList(),
        });
        return new CreateAdminUserResponse { Id = user.Id };
    }

    static UpdateAdminUserResponse UpdateAdminUser(Store s, UpdateAdminUserRequest r)
    {
        var u = User(s, r.Id);
        CheckUser(s, u.Id, r.FirstName, r.Surname, r.Mobile, r.AccessLH, r.AccessWeb, r.AccessCode, Clean(r.Email), u.CustomerId, r.AllowedRegionIds, r.Roles);
        Http.Check((r.NotificationIds.Any(n => s.Notifications.All(x => x.Id != n)), "NotificationIds", "Unknown notification id"));
        u.FirstName = r.FirstName!.Trim();
        u.Surname = r.Surname!.Trim();
        u.Email = Clean(r.Email);
        u.Mobile = Clean(r.Mobile);
        u.AccessCode = Clean(r.AccessCode);
        u.Enabled = r.Enabled ?? u.Enabled;
        u.AccessLH = r.AccessLH;
        u.AccessWeb = r.AccessWeb;
        u.AuthId ??= r.AccessWeb ? $"user|{u.Id}" : null;
        u.AllowedRegionIds = r.AllowedRegionIds.Distinct().ToList();
        u.Roles = r.Roles.Distinct().ToList();
        u.NotificationIds = r.NotificationIds.Distinct().ToList();
        return new UpdateAdminUserResponse { Id = u.Id };
    }

    static DeleteAdminUserResponse DeleteAdminUser(Store s, DeleteAdminUserRequest r)
    {
        s.Users.Remove(User(s, r.Id));
        return new DeleteAdminUserResponse { Id = r.Id };
    }

    static PagedResponse<ListCustomerUserResponse> ListCustomerUsers(Store s, ListCustomerUsersRequest r) => Http.Page(
        s.Users.Where(u => r.CustomerId is null || u.CustomerId == r.CustomerId).Select(u => new ListCustomerUserResponse
        {
            Id = u.Id,
            FirstName = u.FirstName,
            Surname = u.Surname,
            Discriminator = u.Discriminator,
            AccessLH = u.AccessLH,
            AccessWeb = u.AccessWeb,
            Enabled = u.Enabled,
        }), null, false, u => u.Id, r.PageNumber, r.PageSize);

    static GetCustomerUserResponse GetCustomerUser(Store s, GetCustomerUserRequest r)
    {
        var u = User(s, r.Id);
        return new GetCustomerUserResponse
        {
            Id = u.Id,
            FirstName = u.FirstName,
            Surname = u.Surname,
            Mobile = u.Mobile,
            Email = u.Email,
            AccessLH = u.AccessLH,
            AccessWeb = u.AccessWeb,
            AccessCode = u.AccessCode,
            Discriminator = u.Discriminator,
            AuthId = u.AuthId,
            Enabled = u.Enabled,
            CustomerId = u.CustomerId,
            CustomerName = CustomerName(s, u.CustomerId),
        };
    }

    static string CreateCustomerUser(Store s, CreateCustomerUserRequest r)
    {
        var accessLH = r.AccessLH ?? false;
        var accessWeb = r.AccessWeb ?? false;
        Http.Check((r.CustomerId is null, "CustomerId", "A customer is required"));
        CheckUser(s, 0, r.FirstName, r.Surname, r.Mobile, accessLH, accessWeb, r.AccessCode, Clean(r.Email), r.CustomerId, null, null);
        var user = Add(s, new User
        {
            Discriminator = "CustomerUser",
            FirstName = r.FirstName.Trim(),
            Surname = r.Surname.Trim(),
            Mobile = Clean(r.Mobile),
            Email = Clean(r.Email),
            AccessCode = Clean(r.AccessCode),
            AccessLH = accessLH,
            AccessWeb = accessWeb,
            Enabled = r.Enabled,
            CustomerId = r.CustomerId,
        });
        return user.Id.ToString();
    }

    static UpdateCustomerUserResponse UpdateCustomerUser(Store s, UpdateCustomerUserRequest r)
    {
        var u = User(s, r.Id);
        CheckUser(s, u.Id, r.FirstName, r.Surname, r.Mobile, r.AccessLH, r.AccessWeb, r.AccessCode, Clean(r.Email), r.CustomerId, null, null);
        u.FirstName = r.FirstName!.Trim();
        u.Surname = r.Surname!.Trim();
        u.Email = Clean(r.Email);
        u.Mobile = Clean(r.Mobile);
        u.AccessCode = Clean(r.AccessCode);
        u.AccessLH = r.AccessLH;
        u.AccessWeb = r.AccessWeb;
        u.AuthId ??= r.AccessWeb ? $"user|{u.Id}" : null;
        u.CustomerId = r.CustomerId ?? u.CustomerId;
        u.Enabled = r.Enabled ?? u.Enabled;
        return new UpdateCustomerUserResponse { Id = u.Id };
    }

    static PatchCustomerUserResponse PatchCustomerUser(Store s, PatchCustomerUserRequest r)
    {
        User(s, r.Id).Enabled = r.Enabled;
        return new PatchCustomerUserResponse { Id = r.Id };
    }

    /// <summary>A six-digit one-time code the user can type instead of their access code until it expires.</summary>
    static CreateTempCodeResponse CreateTempCode(Store s, CreateTempCodeRequest r)
    {
        var u = User(s, r.Id);
        Http.Check((r.ExpiryTime <= Http.Now, "ExpiryTime", "The expiry time must be in the future"));
        u.TempCode = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
        u.TempCodeExpiry = r.ExpiryTime;
        return new CreateTempCodeResponse { Code = u.TempCode, ExpiryTime = r.ExpiryTime };
    }

    static User Caller(Store s, HttpContext context) =>
        Auth.Caller(context, s) ?? throw new ApiError(401, "Unauthorized", ("Authorization", "A valid bearer token of a signed-in user is required"));

    static ListNotificationResponse Row(Notification n) => new() { Id = n.Id, Name = n.Name, Description = n.Description, Type = n.Type };

    static GetProfileResponse GetProfile(Store s, HttpContext context)
    {
        var u = Caller(s, context);
        return new GetProfileResponse
        {
            FirstName = u.FirstName,
            LastName = u.Surname,
            Email = u.Email,
            Mobile = u.Mobile,
            Notifications = s.Notifications.Where(n => u.NotificationIds.Contains(n.Id)).Select(Row).ToList(),
        };
    }

    static UpdateProfileResponse UpdateProfile(Store s, UpdateProfileRequest r, HttpContext context)
    {
        var u = Caller(s, context);
        var mobileError = Common.Contracts.Profile.Validator.ValidateMobile(r.Mobile ?? "");
        Http.Check(
            (string.IsNullOrWhiteSpace(r.FirstName), "FirstName", "First name is required"),
            (string.IsNullOrWhiteSpace(r.LastName), "LastName", "Last name is required"),
            (mobileError != "", "Mobile", mobileError),
            (r.Email is not null && !string.Equals(r.Email.Trim(), u.Email, StringComparison.OrdinalIgnoreCase), "Email", "The e-mail address cannot be changed here"),
            (r.NotificationIds.Any(n => s.Notifications.All(x => x.Id != n)), "NotificationIds", "Unknown notification id"));
        u.FirstName = r.FirstName!.Trim();
        u.Surname = r.LastName!.Trim();
        u.Mobile = Clean(r.Mobile);
        u.NotificationIds = r.NotificationIds.Distinct().ToList();
        return new UpdateProfileResponse { Email = u.Email };
    }

    static Role Role(Store s, string id) => s.Roles.FirstOrDefault(x => x.Id == id) ?? throw ApiError.NotFound("Role", id);

    static GetRoleResponse GetRole(Store s, GetRoleRequest r)
    {
        var role = Role(s, r.Id);
        return new GetRoleResponse
        {
            Id = role.Id,
            Name = role.Name,
            Description = role.Description,
            Permissions = role.Permissions.Select(p => new ListPermissionsResponse
            {
                Name = p,
                Description = p == "*" ? "Every permission" : s.Permissions.FirstOrDefault(x => x.Name == p)?.Description,
            }).ToList(),
        };
    }

    static void CheckRole(Store s, string id, string? name) => Http.Check(
        (string.IsNullOrWhiteSpace(name), "Name", "Name is required"),
        (s.Roles.Any(x => x.Id != id && string.Equals(x.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase)), "Name", $"A role named {name} already exists"));

    static CreateRoleResponse CreateRole(Store s, CreateRoleRequest r)
    {
        CheckRole(s, "", r.Name);
        var role = new Role { Id = "rol_" + Guid.NewGuid().ToString("N")[..12], Name = r.Name!.Trim(), Description = Clean(r.Description) };
        s.Roles.Add(role);
        return new CreateRoleResponse { Id = role.Id };
    }

    /// <summary>A rename is carried over to the users who hold the role (users name their roles).</summary>
    static UpdateRoleResponse UpdateRole(Store s, UpdateRoleRequest r)
    {
        var role = Role(s, r.Id);
        CheckRole(s, role.Id, r.Name);
        var name = r.Name!.Trim();
        foreach (var u in s.Users.Where(u => u.Roles.Contains(role.Name)))
        {
            u.Roles = u.Roles.Select(x => x == role.Name ? name : x).ToList();
        }
        role.Name = name;
        role.Description = Clean(r.Description);
        return new UpdateRoleResponse { Id = role.Id };
    }

    static AssignPermissionsToRoleResponse AssignPermissions(Store s, AssignPermissionsToRoleRequest r)
    {
        var role = Role(s, r.Id);
        var unknown = r.PermissionValues.Where(p => p != "*" && s.Permissions.All(x => x.Name != p)).ToList();
        Http.Check((unknown.Count > 0, "PermissionValues", $"Unknown permissions: {string.Join(", ", unknown)}"));
        role.Permissions = r.PermissionValues.Distinct().ToList();
        return new AssignPermissionsToRoleResponse { Id = role.Id };
    }

    static Notification Notification(Store s, int id) => s.Notifications.FirstOrDefault(x => x.Id == id) ?? throw ApiError.NotFound("Notification", id);

    static PagedResponse<ListNotificationResponse> ListNotifications(Store s, ListNotificationRequest r)
    {
        var search = r.SearchString?.Trim();
        return Http.Page(s.Notifications.Where(n => string.IsNullOrEmpty(search) || Http.Contains(n.Name, search) || Http.Contains(n.Description, search))
            .Select(Row), null, false, n => n.Id, 1, 0);
    }

    static GetNotificationResponse GetNotification(Store s, GetNotificationRequest r)
    {
        var n = Notification(s, r.Id);
        return new GetNotificationResponse { Id = n.Id, Name = n.Name, Description = n.Description, Type = n.Type };
    }

    static void CheckNotification(string? name, NotificationType type) => Http.Check(
        (string.IsNullOrWhiteSpace(name), "Name", "Name is required"),
        (!Enum.IsDefined(type), "Type", "Unknown notification type"));

    static CreateNotificationResponse CreateNotification(Store s, CreateNotificationRequest r)
    {
        CheckNotification(r.Name, r.Type);
        var n = new Notification { Id = s.NextId(s.Notifications, x => x.Id), Name = r.Name!.Trim(), Description = Clean(r.Description), Type = r.Type };
        s.Notifications.Add(n);
        return new CreateNotificationResponse { Id = n.Id };
    }

    static UpdateNotificationResponse UpdateNotification(Store s, UpdateNotificationRequest r)
    {
        var n = Notification(s, r.Id);
        CheckNotification(r.Name, r.Type);
        n.Name = r.Name!.Trim();
        n.Description = Clean(r.Description);
        n.Type = r.Type;
        return new UpdateNotificationResponse { Id = n.Id };
    }

    /// <summary>Deleting a notification also takes it off every user's list.</summary>
    static DeleteNotificationResponse DeleteNotification(Store s, DeleteNotificationRequest r)
    {
        s.Notifications.Remove(Notification(s, r.Id));
        foreach (var u in s.Users) u.NotificationIds.Remove(r.Id);
        return new DeleteNotificationResponse { Id = r.Id };
    }
}
