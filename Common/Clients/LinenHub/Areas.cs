/*
 * Declares the LinenHub HTTP API as Refit interfaces, one per resource area, where each method
 * maps one call to one route and returns the deserialized response. Refit generates the
 * implementations at runtime from the attributes. LinenHubApiClient builds one proxy per interface
 * over a single shared HttpClient and one settings object, so every method here uses that client's
 * base address and headers and the same query formatting. The request and response types come from
 * the Common.Contracts namespaces imported above, and most list endpoints wrap their rows in
 * PagedResponse. The non-attributed wrapper methods run inside the interface itself and then pass
 * the call to a Refit-generated method.
 */
using Common.Contracts.Adjustments;
using Common.Contracts.AdminUsers;
using Common.Contracts.AdminUsers.ChangePassword;
using Common.Contracts.Auth.Permissions;
using Common.Contracts.Auth.Roles;
using Common.Contracts.BillingRegions;
using Common.Contracts.Customers;
using Common.Contracts.CustomerUsers;
using Common.Contracts.CustomerUsers.ResetPassword;
using Common.Contracts.CustomerUsers.TempCode;
using Common.Contracts.Dashboard;
using Common.Contracts.Devices;
using Common.Contracts.Devices.GetSettings;
using Common.Contracts.Devices.UpdateSettings;
using Common.Contracts.Email.CustomerStock;
using Common.Contracts.Events;
using Common.Contracts.Notifications;
using Common.Contracts.PreBillingSummaries;
using Common.Contracts.Products;
using Common.Contracts.Profile.Get;
using Common.Contracts.Profile.Update;
using Common.Contracts.Regions;
using Common.Contracts.Reports.AuditLog;
using Common.Contracts.Reports.CustomersInvoiceAccrualReport;
using Common.Contracts.Reports.Stock;
using Common.Contracts.Reports.StockMovement;
using Common.Core.Models;
using Refit;

namespace Common.Clients.LinenHub;

// GET methods send the request's properties as query parameters; POST, PUT and PATCH send it as the
// JSON body; DELETE sends only the id in the route. "{request.Id}" in a route takes the request's Id.
// Refit cannot bind a route value to a property of a [Body] parameter, so a method with both is a
// default interface method that passes request.Id to a "...ById" Refit method.

public interface IAdjustmentsApi
{
    /// <summary>
    /// The request goes as the JSON body, so TimeStamp is written by the JSON serializer and not by
    /// the query formatter. The response carries the id of the new adjustment.
    /// </summary>
    [Post("/api/adjustments")]
    Task<CreateAdjustmentResponse> Create([Body] CreateAdjustmentRequest request, CancellationToken cancellationToken = default);
}

public interface IAdminUsersApi
{
    /// <summary>
    /// PageSize and PageNumber are plain ints, so they are always sent, even when left at 0. The
    /// other filters are nullable and can be left unset.
    /// </summary>
    [Get("/api/adminusers")]
    Task<PagedResponse<ListAdminUserResponse>> List([Query] ListAdminUserRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The request has only Id, so this call is just a GET on that id's path.
    /// </summary>
    [Get("/api/adminusers/{request.Id}")]
    Task<GetAdminUserResponse> Get(GetAdminUserRequest request, CancellationToken cancellationToken = default);

    [Post("/api/adminusers")]
    Task<CreateAdminUserResponse> Create([Body] CreateAdminUserRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The wrapper reads request.Id before any HTTP call, so a null request throws
    /// NullReferenceException here. The whole request, including Id, is still serialized into the
    /// body, so the route id and the body id start out as the same value.
    /// </summary>
    Task<UpdateAdminUserResponse> Update(UpdateAdminUserRequest request, CancellationToken cancellationToken = default)
        => UpdateById(request.Id, request, cancellationToken);

    /// <summary>
    /// Reached through Update. When called directly, the id argument alone decides the route,
    /// whatever request.Id holds.
    /// </summary>
    [Put("/api/adminusers/{id}")]
    Task<UpdateAdminUserResponse> UpdateById(int id, [Body] UpdateAdminUserRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// No body is sent. The request object only supplies the id for the route.
    /// </summary>
    [Delete("/api/adminusers/{request.Id}")]
    Task<DeleteAdminUserResponse> Delete(DeleteAdminUserRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The user is named by the AuthId string in the body, not by the numeric id in the route.
    /// </summary>
    [Post("/api/adminusers/resetpassword")]
    Task<ResetAdminUserPasswordResponse> ResetPassword([Body] ResetAdminUserPasswordRequest request, CancellationToken cancellationToken = default);
}

public interface IBillingRegionsApi
{
    /// <summary>
    /// The only filter is an optional parent region id. Results still come back as a PagedResponse
    /// even though the request has no page size or page number.
    /// </summary>
    [Get("/api/billingregions")]
    Task<PagedResponse<ListBillingRegionResponse>> List([Query] ListBillingRegionRequest request, CancellationToken cancellationToken = default);
}

public interface ICustomersApi
{
    [Get("/api/customers")]
    Task<PagedResponse<ListCustomersResponse>> List([Query] ListCustomersRequest request, CancellationToken cancellationToken = default);

    [Get("/api/customers/{request.Id}")]
    Task<GetCustomerResponse> Get(GetCustomerRequest request, CancellationToken cancellationToken = default);

    [Post("/api/customers")]
    Task<CreateCustomerResponse> Create([Body] CreateCustomerRequest request, CancellationToken cancellationToken = default);

    Task<UpdateCustomerResponse> Update(UpdateCustomerRequest request, CancellationToken cancellationToken = default)
        => UpdateById(request.Id, request, cancellationToken);

    [Put("/api/customers/{id}")]
    Task<UpdateCustomerResponse> UpdateById(int id, [Body] UpdateCustomerRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Id fills the route. DateEffective, when set, is written by QueryValueFormatter in ISO 8601
    /// round-trip form.
    /// </summary>
    [Get("/api/customers/{request.Id}/stock")]
    Task<GetCustomerStockResponse> GetStock([Query] GetCustomerStockRequest request, CancellationToken cancellationToken = default);
}

public interface ICustomerUsersApi
{
    [Get("/api/customerusers")]
    Task<PagedResponse<ListCustomerUserResponse>> List([Query] ListCustomerUsersRequest request, CancellationToken cancellationToken = default);

    [Get("/api/customerusers/{request.Id}")]
    Task<GetCustomerUserResponse> Get(GetCustomerUserRequest request, CancellationToken cancellationToken = default);

    /// <summary>Returns the new user's id as text.</summary>
    [Post("/api/customerusers")]
    Task<string> Create([Body] CreateCustomerUserRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Uses the same Id-forwarding wrapper as IAdminUsersApi.Update, so the same null-request rule
    /// applies.
    /// </summary>
    Task<UpdateCustomerUserResponse> Update(UpdateCustomerUserRequest request, CancellationToken cancellationToken = default)
        => UpdateById(request.Id, request, cancellationToken);

    [Put("/api/customerusers/{id}")]
    Task<UpdateCustomerUserResponse> UpdateById(int id, [Body] UpdateCustomerUserRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The PATCH body is the whole PatchCustomerUserRequest, which holds only Id and Enabled, so
    /// this call can change Enabled and nothing else.
    /// </summary>
    Task<PatchCustomerUserResponse> Patch(PatchCustomerUserRequest request, CancellationToken cancellationToken = default)
        => PatchById(request.Id, request, cancellationToken);

    [Patch("/api/customerusers/{id}")]
    Task<PatchCustomerUserResponse> PatchById(int id, [Body] PatchCustomerUserRequest request, CancellationToken cancellationToken = default);

    [Post("/api/customerusers/resetpassword")]
    Task<ResetPasswordResponse> ResetPassword([Body] ResetPasswordRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// ExpiryTime goes in the JSON body, so its format comes from the JSON serializer and not from
    /// QueryValueFormatter.
    /// </summary>
    Task<CreateTempCodeResponse> CreateTempCode(CreateTempCodeRequest request, CancellationToken cancellationToken = default)
        => CreateTempCodeById(request.Id, request, cancellationToken);

    [Post("/api/customerusers/{id}/tempcode")]
    Task<CreateTempCodeResponse> CreateTempCodeById(int id, [Body] CreateTempCodeRequest request, CancellationToken cancellationToken = default);
}

public interface IDashboardApi
{
    /// <summary>
    /// RegionIds is a list, and CollectionFormat.Multi repeats the key for each value. For example,
    /// ids 3 and 5 become RegionIds=3&amp;RegionIds=5.
    /// </summary>
    [Get("/api/dashboard")]
    Task<GetDashboardResponse> Get([Query] GetDashboardRequest request, CancellationToken cancellationToken = default);
}

public interface IDevicesApi
{
    [Get("/api/devices")]
    Task<PagedResponse<ListDeviceResponse>> List([Query] ListDeviceRequest request, CancellationToken cancellationToken = default);

    [Get("/api/devices/{request.Id}")]
    Task<GetDeviceResponse> Get(GetDeviceRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the device model type from BalenaCloudSDK, deserialized straight from the response,
    /// instead of a LinenHub contract type.
    /// </summary>
    [Get("/api/devices/{request.Id}/status")]
    Task<BalenaCloudSDK.Model.Device> GetStatus(GetDeviceStatusRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The settings come back as a single EnvVariable, not as a response contract.
    /// </summary>
    [Get("/api/devices/{request.Id}/settings")]
    Task<EnvVariable> GetSettings(GetDeviceSettingsRequest request, CancellationToken cancellationToken = default);

    Task<UpdateDeviceResponse> Update(UpdateDeviceRequest request, CancellationToken cancellationToken = default)
        => UpdateById(request.Id, request, cancellationToken);

    [Put("/api/devices/{id}")]
    Task<UpdateDeviceResponse> UpdateById(int id, [Body] UpdateDeviceRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Uses the same Id-forwarding pattern as Update, but targets the /settings subroute with its
    /// own request and response types.
    /// </summary>
    Task<UpdateDeviceSettingsResponse> UpdateSettings(UpdateDeviceSettingsRequest request, CancellationToken cancellationToken = default)
        => UpdateSettingsById(request.Id, request, cancellationToken);

    [Put("/api/devices/{id}/settings")]
    Task<UpdateDeviceSettingsResponse> UpdateSettingsById(int id, [Body] UpdateDeviceSettingsRequest request, CancellationToken cancellationToken = default);
}

public interface IEmailApi
{
    [Post("/api/email/customerstock")]
    Task<SendCustomerStockEmailResponse> SendCustomerStockEmail([Body] GetCustomerStockEmailRequest request, CancellationToken cancellationToken = default);
}

public interface IEventsApi
{
    /// <summary>
    /// This is the only list call for events and it returns summaries. Full detail for one event
    /// comes from Get.
    /// </summary>
    [Get("/api/events")]
    Task<PagedResponse<ListEventSummaryResponse>> ListSummaries([Query] ListEventSummaryRequest request, CancellationToken cancellationToken = default);

    [Get("/api/events/{request.Id}")]
    Task<GetEventResponse> Get(GetEventRequest request, CancellationToken cancellationToken = default);
}

public interface INotificationsApi
{
    [Get("/api/notifications")]
    Task<PagedResponse<ListNotificationResponse>> List([Query] ListNotificationRequest request, CancellationToken cancellationToken = default);

    [Get("/api/notifications/{request.Id}")]
    Task<GetNotificationResponse> Get(GetNotificationRequest request, CancellationToken cancellationToken = default);

    [Post("/api/notifications")]
    Task<CreateNotificationResponse> Create([Body] CreateNotificationRequest? request, CancellationToken cancellationToken = default);

    Task<UpdateNotificationResponse> Update(UpdateNotificationRequest request, CancellationToken cancellationToken = default)
        => UpdateById(request.Id, request, cancellationToken);

    [Put("/api/notifications/{id}")]
    Task<UpdateNotificationResponse> UpdateById(int id, [Body] UpdateNotificationRequest request, CancellationToken cancellationToken = default);

    [Delete("/api/notifications/{request.Id}")]
    Task<DeleteNotificationResponse> Delete(DeleteNotificationRequest request, CancellationToken cancellationToken = default);
}

public interface IPermissionsApi
{
    /// <summary>
    /// Takes no request, so no query string is sent. It returns a plain list rather than a
    /// PagedResponse, so all permissions arrive in one response.
    /// </summary>
    [Get("/api/permissions")]
    Task<List<ListPermissionsResponse>> List(CancellationToken cancellationToken = default);
}

public interface IPreBillingSummariesApi
{
    [Get("/api/prebillingsummaries")]
    Task<PagedResponse<ListPreBillingSummariesResponse>> List([Query] ListPreBillingSummariesRequest request, CancellationToken cancellationToken = default);

    [Get("/api/prebillingsummaries/{request.Id}")]
    Task<GetPreBillingSummaryResponse> Get(GetPreBillingSummaryRequest request, CancellationToken cancellationToken = default);

    Task<PatchPreBillingSummaryResponse> Patch(PatchPreBillingSummaryRequest request, CancellationToken cancellationToken = default)
        => PatchById(request.Id, request, cancellationToken);

    [Patch("/api/prebillingsummaries/{id}")]
    Task<PatchPreBillingSummaryResponse> PatchById(int id, [Body] PatchPreBillingSummaryRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Approves several summaries in one POST whose body is the whole
    /// BulkApprovePreBillingSummaryRequest, instead of one call per id.
    /// </summary>
    [Post("/api/prebillingsummaries/bulkapprove")]
    Task<BulkApprovePreBillingSummaryResponse> BulkApprove([Body] BulkApprovePreBillingSummaryRequest request, CancellationToken cancellationToken = default);
}

public interface IProductsApi
{
    [Get("/api/products")]
    Task<PagedResponse<ListProductResponse>> List([Query] ListProductRequest request, CancellationToken cancellationToken = default);

    [Get("/api/products/{request.Id}")]
    Task<GetProductResponse> Get(GetProductRequest request, CancellationToken cancellationToken = default);

    [Post("/api/products")]
    Task<CreateProductResponse> Create([Body] CreateProductRequest? request, CancellationToken cancellationToken = default);

    Task<UpdateProductResponse> Update(UpdateProductRequest request, CancellationToken cancellationToken = default)
        => UpdateById(request.Id, request, cancellationToken);

    [Put("/api/products/{id}")]
    Task<UpdateProductResponse> UpdateById(int id, [Body] UpdateProductRequest request, CancellationToken cancellationToken = default);
}

public interface IProfileApi
{
    /// <summary>The signed-in caller's profile (from the bearer token).</summary>
    [Get("/api/profile")]
    Task<GetProfileResponse> Get(CancellationToken cancellationToken = default);

    /// <summary>
    /// The route has no id. The update applies to the same caller whose profile Get returns.
    /// </summary>
    [Put("/api/profile")]
    Task<UpdateProfileResponse> Update([Body] UpdateProfileRequest request, CancellationToken cancellationToken = default);
}

public interface IRegionsApi
{
    [Get("/api/regions")]
    Task<PagedResponse<ListRegionResponse>> List([Query] ListRegionRequest request, CancellationToken cancellationToken = default);
}

public interface IReportsApi
{
    [Get("/api/reports/auditlog")]
    Task<AuditLogResponse> GetAuditLogReport([Query] AuditLogRequest request, CancellationToken cancellationToken = default);

    [Get("/api/reports/customersinvoiceaccrual")]
    Task<CustomersInvoiceAccrualResponse> GetCustomersInvoiceAccrualReport([Query] CustomersInvoiceAccrualRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The summary and detailed stock movement reports take the same StockMovementRequest and
    /// return the same StockMovementResponse type. Only the route differs.
    /// </summary>
    [Get("/api/reports/stockmovement")]
    Task<StockMovementResponse> GetStockMovementReport([Query] StockMovementRequest request, CancellationToken cancellationToken = default);

    [Get("/api/reports/stockmovement/detailed")]
    Task<StockMovementResponse> GetStockMovementDetailedReport([Query] StockMovementRequest request, CancellationToken cancellationToken = default);

    [Get("/api/reports/stock")]
    Task<StockReportResponse> GetStockRecReport([Query] StockReportRequest request, CancellationToken cancellationToken = default);
}

public interface IRolesApi
{
    /// <summary>
    /// ListRolesRequest has no properties, so the query string is empty. The result is a plain
    /// list, not paged.
    /// </summary>
    [Get("/api/roles")]
    Task<List<ListRolesResponse>> List([Query] ListRolesRequest request, CancellationToken cancellationToken = default);

    [Get("/api/roles/{request.Id}")]
    Task<GetRoleResponse> Get(GetRoleRequest request, CancellationToken cancellationToken = default);

    [Post("/api/roles")]
    Task<CreateRoleResponse> Create([Body] CreateRoleRequest request, CancellationToken cancellationToken = default);

    Task<UpdateRoleResponse> Update(UpdateRoleRequest request, CancellationToken cancellationToken = default)
        => UpdateById(request.Id, request, cancellationToken);

    /// <summary>
    /// Role ids are strings, so the role ...ById methods take a string id where the other areas
    /// take an int.
    /// </summary>
    [Put("/api/roles/{id}")]
    Task<UpdateRoleResponse> UpdateById(string id, [Body] UpdateRoleRequest request, CancellationToken cancellationToken = default);

    Task<AssignPermissionsToRoleResponse> AssignPermissions(AssignPermissionsToRoleRequest request, CancellationToken cancellationToken = default)
        => AssignPermissionsById(request.Id, request, cancellationToken);

    /// <summary>
    /// The body carries PermissionValues together with Id, and the wrapper above supplies
    /// request.Id for the route.
    /// </summary>
    [Post("/api/roles/{id}/permissions")]
    Task<AssignPermissionsToRoleResponse> AssignPermissionsById(string id, [Body] AssignPermissionsToRoleRequest request, CancellationToken cancellationToken = default);
}
