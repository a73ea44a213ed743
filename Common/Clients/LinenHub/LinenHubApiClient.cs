/*
 * Builds one client object for the whole LinenHub API. The constructor creates a single
 * RefitSettings and uses it with the caller's HttpClient to generate every area proxy, and each
 * proxy is exposed as a read-only property. All proxies therefore share one HttpClient, one base
 * address and one set of default headers, so a change to the HttpClient affects every area. The
 * nested formatter decides how query values are written, so enums and dates look the same in every
 * GET call. The HttpClient stays owned by the caller, and this class never disposes it.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Refit;

namespace Common.Clients.LinenHub;

/// <summary>
/// Each property returns the proxy for one area of routes. The interface has no methods of its own.
/// </summary>
public interface ILinenHubApiClient
{
    IAdjustmentsApi Adjustments { get; }
    IAdminUsersApi AdminUsers { get; }
    IBillingRegionsApi BillingRegions { get; }
    ICustomersApi Customers { get; }
    ICustomerUsersApi CustomerUsers { get; }
    IDashboardApi Dashboard { get; }
    IDevicesApi Devices { get; }
    IEmailApi Email { get; }
    IEventsApi Events { get; }
    INotificationsApi Notifications { get; }
    IPermissionsApi Permissions { get; }
    IPreBillingSummariesApi PreBillingSummaries { get; }
    IProductsApi Products { get; }
    IProfileApi Profile { get; }
    IRegionsApi Regions { get; }
    IReportsApi Reports { get; }
    IRolesApi Roles { get; }
}

/// <summary>
/// The LinenHub API over the given HttpClient (its BaseAddress is the API's base URL).
/// JSON uses the web defaults with enums as numbers; query values send enums as numbers and
/// dates in ISO 8601; lists go as repeated keys.
/// </summary>
public class LinenHubApiClient : ILinenHubApiClient
{
    /// <summary>
    /// The HttpClient must already have BaseAddress set, because every route in the area interfaces
    /// is relative and begins with /api.
    /// </summary>
    public LinenHubApiClient(HttpClient httpClient)
    {
        // JsonSerializerDefaults.Web gives camelCase property names and case-insensitive reading.
        // No enum converter is added, so enums in bodies are written as numbers. Buffered makes
        // Refit serialize the whole body before sending, so requests carry a Content-Length
        // instead of being streamed.
        var settings = new RefitSettings
        {
            ContentSerializer = new SystemTextJsonContentSerializer(new JsonSerializerOptions(JsonSerializerDefaults.Web)),
            UrlParameterFormatter = new QueryValueFormatter(),
            CollectionFormat = CollectionFormat.Multi,
            Buffered = true,
        };

        // Each proxy is generated once here and kept for the life of this object. Calls on it go
        // through the shared HttpClient and settings.
        Adjustments = RestService.For<IAdjustmentsApi>(httpClient, settings);
        AdminUsers = RestService.For<IAdminUsersApi>(httpClient, settings);
        BillingRegions = RestService.For<IBillingRegionsApi>(httpClient, settings);
        Customers = RestService.For<ICustomersApi>(httpClient, settings);
        CustomerUsers = RestService.For<ICustomerUsersApi>(httpClient, settings);
        Dashboard = RestService.For<IDashboardApi>(httpClient, settings);
        Devices = RestService.For<IDevicesApi>(httpClient, settings);
        Email = RestService.For<IEmailApi>(httpClient, settings);
        Events = RestService.For<IEventsApi>(httpClient, settings);
        Notifications = RestService.For<INotificationsApi>(httpClient, settings);
        Permissions = RestService.For<IPermissionsApi>(httpClient, settings);
        PreBillingSummaries = RestService.For<IPreBillingSummariesApi>(httpClient, settings);
        Products = RestService.For<IProductsApi>(httpClient, settings);
        Profile = RestService.For<IProfileApi>(httpClient, settings);
        Regions = RestService.For<IRegionsApi>(httpClient, settings);
        Reports = RestService.For<IReportsApi>(httpClient, settings);
        Roles = RestService.For<IRolesApi>(httpClient, settings);
    }

    public IAdjustmentsApi Adjustments { get; }
    public IAdminUsersApi AdminUsers { get; }
    public IBillingRegionsApi BillingRegions { get; }
    public ICustomersApi Customers { get; }
    public ICustomerUsersApi CustomerUsers { get; }
    public IDashboardApi Dashboard { get; }
    public IDevicesApi Devices { get; }
    public IEmailApi Email { get; }
    public IEventsApi Events { get; }
    public INotificationsApi Notifications { get; }
    public IPermissionsApi Permissions { get; }
    public IPreBillingSummariesApi PreBillingSummaries { get; }
    public IProductsApi Products { get; }
    public IProfileApi Profile { get; }
    public IRegionsApi Regions { get; }
    public IReportsApi Reports { get; }
    public IRolesApi Roles { get; }

    /// <summary>Enums as their numbers, dates as ISO 8601, everything else as Refit does.</summary>
    private sealed class QueryValueFormatter : DefaultUrlParameterFormatter
    {
        /// <summary>
        /// A boxed nullable that has a value arrives as its underlying type, so nullable enums and
        /// dates also match these cases, while null falls through to the base formatter. For an
        /// enum member whose underlying value is 2, the query gets "2", not the member name. Dates
        /// use the round-trip "o" format, which ends in Z for Utc, ends in an offset for Local and
        /// has no suffix for Unspecified.
        /// </summary>
        public override string? Format(object? value, ICustomAttributeProvider attributeProvider, Type type)
        {
            return value switch
            {
                Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
                DateTime d => d.ToString("o", CultureInfo.InvariantCulture),
                DateTimeOffset d => d.ToString("o", CultureInfo.InvariantCulture),
                _ => base.Format(value, attributeProvider, type),
            };
        }
    }
}
