// Stand-in for the licence management web service, which can't be had here. It keeps its state in
// memory, knows only the account it was started with (--user, --password) and, being a licence
// server stand-in, always refuses: it never issues a licence text.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Vallarix.LMS.WebService.Models;
using Vallarix.LMS.WebService.Models.CheckLicenses;
using Vallarix.LMS.WebService.Models.Computers;
using Vallarix.LMS.WebService.Models.Login;

namespace Vallarix.LMS.WebService.StandIn;

public static class LicenseServerApp
{
    public static async Task Main(string[] args)
    {
        await Build(args).RunAsync();
    }

    /// <summary>
    /// Builds the server; it listens on http://localhost:7072 unless --urls says otherwise.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://localhost:7072");
        var app = builder.Build();

        var user = app.Configuration["user"];
        var password = app.Configuration["password"];
        var tokens = new ConcurrentDictionary<string, string>();
        var computers = new ConcurrentDictionary<string, bool>();

        string NewToken(string login)
        {
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            tokens[token] = login;
            return token;
        }
        bool IsAuthorized(HttpRequest request, out string token)
        {
            token = request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ", StringComparison.Ordinal)
                ? header["Bearer ".Length..]
                : string.Empty;
            return tokens.ContainsKey(token);
        }

        app.MapGet("/", () => Results.Ok());

        app.MapPost("/Account", (LoginRequest request) =>
            !string.IsNullOrEmpty(user) && request.Login == user && request.Password == password
                ? Results.Text(NewToken(user))
                : Results.Unauthorized());

        app.MapGet("/Account/RefreshToken", (HttpRequest request) =>
            IsAuthorized(request, out var token) && tokens.TryRemove(token, out var login)
                ? Results.Text(NewToken(login))
                : Results.Unauthorized());

        app.MapPost("/Computer/Register", (HttpRequest http, RegisterComputerRequest request) =>
        {
            if (!IsAuthorized(http, out _))
                return Results.Unauthorized();
            if (string.IsNullOrWhiteSpace(request.ComputerId))
                return Results.Ok(new RegisterComputerResponse { ResponseType = EBasicResponseType.Failure, ErrorMessage = "The computer id is missing." });
            computers[request.ComputerId] = true;
            return Results.Ok(new RegisterComputerResponse { ResponseType = EBasicResponseType.Success });
        });

        app.MapPost("/License", (HttpRequest http, CheckLicensesRequest request) =>
        {
            if (!IsAuthorized(http, out _))
                return Results.Unauthorized();
            if (request.NodeId == null || !computers.ContainsKey(request.NodeId))
                return Results.Ok(new CheckLicensesResponse { ResponseType = ECheckLicensesResponseType.NodeUnknown, ErrorMessage = "The computer is not registered." });
            return Results.Ok(new CheckLicensesResponse
            {
                ResponseType = ECheckLicensesResponseType.Accepted,
                FeaturesStatus = (request.RequestedFeatures ?? [])
                    .Select(f => new FeatureStatusResponse { FeatureId = f.FeatureId, Status = EFeatureCheckStatus.NotActivated })
                    .ToList()
            });
        });

        return app;
    }
}
