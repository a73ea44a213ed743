// Stand-in for the three servers the AdminSite talks to: the LinenHub API, the sign-in service and the
// Elsa workflow server, as one app on http://127.0.0.1:5100 (see README.md).
using System.Collections;
using System.Globalization;
using System.Reflection;
using Microsoft.AspNetCore.Diagnostics;
using Common.Core.Models;
using Microsoft.AspNetCore.Http.HttpResults;

namespace Backend;

public class Program
{
    public const string DefaultUrl = "http://127.0.0.1:5100";

    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration[WebHostDefaults.ServerUrlsKey]))
        {
            builder.WebHost.UseUrls(DefaultUrl);
        }

        builder.Services.AddSingleton(sp =>
            Store.Load(Store.FindSeed(sp.GetRequiredService<IWebHostEnvironment>().ContentRootPath), DateTime.Now));
        builder.Services.Configure<RouteHandlerOptions>(o => o.ThrowOnBadRequest = true);
        var origins = builder.Configuration.GetSection("AppOrigins").Get<string[]>() ?? [];
        builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.WithOrigins(origins).AllowAnyHeader().AllowAnyMethod()));

        var app = builder.Build();
        app.UseExceptionHandler(e => e.Run(async context =>
        {
            var error = context.Features.Get<IExceptionHandlerFeature>()?.Error;
            var problem = error switch
            {
                ApiError api => api,
                BadHttpRequestException bad => new ApiError(bad.StatusCode, "Bad Request", ("Request", bad.Message)),
                _ => new ApiError(500, "Internal Server Error", ("Exception", error?.Message ?? "unknown")),
            };
            await problem.ToResult(context).ExecuteAsync(context);
        }));
        app.UseCors();

        Auth.Map(app);
        ElsaServer.Map(app);

        var api = app.MapGroup("/api");
        api.AddEndpointFilter(async (context, next) =>
        {
            try
            {
                return await next(context);
            }
            catch (ApiError error)
            {
                return error.ToResult(context.HttpContext);
            }
        });
        ApiCustomers.Map(api);
        ApiUsers.Map(api);
        ApiDevices.Map(api);
        ApiEvents.Map(api);
        ApiReports.Map(api);

        app.Run();
    }
}

/// <summary>
/// An error answered as the problem details that the app's LinenHubComponentBase.ShowErrors reads.
/// </summary>
public class ApiError(int status, string title, params (string Name, string Reason)[] errors) : Exception(title)
{
    public int Status { get; } = status;
    public (string Name, string Reason)[] Errors { get; } = errors;

    public static ApiError NotFound(string what, object id) => new(404, "Not Found", ("Id", $"{what} {id} was not found"));

    public static ApiError Invalid(params (string Name, string Reason)[] errors) => new(400, "Validation failed", errors);

    public IResult ToResult(HttpContext context) => Results.Json(new
    {
        type = "about:blank",
        title = Message,
        status = Status,
        errors = Errors.Select(e => new { name = e.Name, reason = e.Reason }),
        traceId = context.TraceIdentifier,
    }, statusCode: Status, contentType: "application/problem+json");
}

/// <summary>Helpers shared by the API areas: locking, request binding, validation, paging.</summary>
public static class Http
{
    /// <summary>Runs the handler under the store's lock and answers 200 with its result as JSON.</summary>
    public static Ok<T> Run<T>(Store store, Func<T> handler)
    {
        lock (store)
        {
            return TypedResults.Ok(handler());
        }
    }

    /// <summary>
    /// Builds a request from the query string (property names, case-insensitive; lists as repeated
    /// keys or comma-separated) and the route values, as Refit sends a [Query] object.
    /// </summary>
    public static T Query<T>(HttpContext context) where T : new()
    {
        var request = new T();
        foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
        {
            var key = context.Request.Query.Keys.FirstOrDefault(k => string.Equals(k, property.Name, StringComparison.OrdinalIgnoreCase));
            if (key is null) continue;
            var values = context.Request.Query[key].SelectMany(v => (v ?? "").Split(',')).Where(v => v != "").ToList();
            property.SetValue(request, Convert(property.PropertyType, values, property.Name));
        }
        return Route(request, context);
    }

    /// <summary>Sets the request's Id from the route's {id}, which wins over the body.</summary>
    public static T Route<T>(T request, HttpContext context)
    {
        var property = typeof(T).GetProperty("Id");
        if (context.Request.RouteValues.TryGetValue("id", out var id) && property is not null)
        {
            property.SetValue(request, Convert(property.PropertyType, [id?.ToString() ?? ""], "Id"));
        }
        return request;
    }

    static object? Convert(Type type, List<string> values, string name)
    {
        var element = type.IsArray ? type.GetElementType() : type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string) ? type.GetGenericArguments()[0] : null;
        if (element is null)
        {
            return values.Count == 0 ? null : Scalar(type, values[^1], name);
        }
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element))!;
        foreach (var value in values) list.Add(Scalar(element, value, name));
        if (!type.IsArray) return list;
        var array = Array.CreateInstance(element, list.Count);
        list.CopyTo(array, 0);
        return array;
    }

    static object? Scalar(Type type, string value, string name)
    {
        var target = Nullable.GetUnderlyingType(type) ?? type;
        try
        {
            if (target == typeof(string)) return value;
            if (target.IsEnum) return Enum.Parse(target, value, ignoreCase: true);
            if (target == typeof(DateTime)) return DateTime.Parse(value, CultureInfo.InvariantCulture);
            if (target == typeof(bool)) return bool.Parse(value);
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException or OverflowException or ArgumentException)
        {
            throw ApiError.Invalid((name, $"'{value}' is not a valid {target.Name}"));
        }
    }

    /// <summary>Throws a 400 listing every rule that failed; each rule is (failed, field, reason).</summary>
    public static void Check(params (bool Failed, string Name, string Reason)[] rules)
    {
        var failed = rules.Where(r => r.Failed).Select(r => (r.Name, r.Reason)).ToArray();
        if (failed.Length > 0) throw ApiError.Invalid(failed);
    }

    /// <summary>
    /// Sorts by the named property of the response type (the grid column's name; the default key
    /// otherwise), then takes the 1-based page. A PageSize of 0 means all rows.
    /// </summary>
    public static PagedResponse<T> Page<T>(IEnumerable<T> rows, string? sortBy, bool descending, Func<T, object?> defaultKey, int pageNumber, int pageSize)
    {
        var property = sortBy is null ? null : typeof(T).GetProperty(sortBy, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        Func<T, object?> key = property is null ? defaultKey : row => property.GetValue(row);
        var sorted = descending ? rows.OrderByDescending(key) : rows.OrderBy(key);
        var all = sorted.ToList();
        var page = pageSize <= 0 ? all : all.Skip((Math.Max(pageNumber, 1) - 1) * pageSize).Take(pageSize).ToList();
        return new PagedResponse<T> { Data = page, TotalCount = all.Count };
    }

    /// <summary>
    /// Whether a row of the region is answered: the region the request names, else the signed-in
    /// caller's allowed regions (every region when no one is signed in).
    /// </summary>
    public static Func<int?, bool> InRegion(HttpContext context, Store store, int? regionId)
    {
        List<int>? allowed = regionId > 0 ? [regionId.Value] : Auth.Caller(context, store)?.AllowedRegionIds;
        return id => allowed is null || (id is not null && allowed.Contains(id.Value));
    }

    /// <summary>Now as a wall-clock time without a zone, like the stored times.</summary>
    public static DateTime Now => DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);

    public static bool Contains(string? text, string search) => text?.Contains(search, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>An end date given without a time of day covers that whole day.</summary>
    public static DateTime EndOf(DateTime end) => end.TimeOfDay == TimeSpan.Zero ? end.AddDays(1).AddTicks(-1) : end;

    public static DateTime ParseDate(string? value, string name) =>
        DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date
            : throw ApiError.Invalid((name, $"'{value}' is not a date"));
}
