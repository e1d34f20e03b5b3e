using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Vallarix.LMS.NodeInfo;
using Vallarix.LMS.WebService.Client;
using Vallarix.LMS.WebService.Models;
using Vallarix.LMS.WebService.Models.CheckLicenses;
using Vallarix.LMS.WebService.Models.Computers;
using Vallarix.LMS.WebService.StandIn;
using Xunit;

namespace Security.Tests;

/// <summary>
/// Runs the client against the stand-in server, started on port 7072 by each test that needs it.
/// </summary>
public class ClmsClientTests
{
    private const string SERVER = "http://localhost:7072";

    private static async Task<WebApplication> StartServerAsync()
    {
        var app = LicenseServerApp.Build(["--user", "alice", "--password", "secret", "--Logging:LogLevel:Default=Warning"]);
        await app.StartAsync();
        return app;
    }

    [Fact]
    public async Task Login_TakesTheTokenOrReportsUnauthorized()
    {
        await using var server = await StartServerAsync();
        var client = new ClmsClient(SERVER);

        var wrong = await client.Login("alice", "wrong");
        Assert.Equal(EBasicResponseType.Failure, wrong.ResponseType);
        Assert.Equal("The user is not authorized 401.", wrong.ErrorMessage);

        var right = await client.Login("alice", "secret");
        Assert.Equal(EBasicResponseType.Success, right.ResponseType);
        // After a successful login the client keeps the returned token and uses it for later
        // calls.
        Assert.Equal(right.Token, client.Token);
    }

    [Fact]
    public async Task RefreshToken_ReplacesTheTokenAndRefusesAnUnknownOne()
    {
        await using var server = await StartServerAsync();
        var client = new ClmsClient(SERVER);
        var first = (await client.Login("alice", "secret")).Token;

        var refreshed = await client.RefreshToken();
        Assert.Equal(EBasicResponseType.Success, refreshed.ResponseType);
        Assert.NotEqual(first, client.Token);

        var stale = await new ClmsClient(SERVER, first).RefreshToken();
        Assert.Equal(EBasicResponseType.Failure, stale.ResponseType);
    }

    [Fact]
    public async Task CheckLicenses_KnowsTheComputerOnlyOnceRegistered()
    {
        await using var server = await StartServerAsync();
        var client = new ClmsClient(SERVER);
        await client.Login("alice", "secret");
        var nodeId = new ComputerInfo("cpu", "board", "drive", "aa:01").NodeId.EncodedValue;
        var request = new CheckLicensesRequest
        {
            VendorName = "Vendor",
            AppId = "App",
            NodeId = nodeId,
            RequestedFeatures = [new FeatureCheckRequest { FeatureId = "F1" }]
        };

        Assert.Equal(ECheckLicensesResponseType.NodeUnknown, (await client.CheckLicenses(request)).ResponseType);
        var register = await client.RegisterComputer(new RegisterComputerRequest { Name = "pc", ComputerId = nodeId });
        Assert.Equal(EBasicResponseType.Success, register.ResponseType);

        var check = await client.CheckLicenses(request);
        Assert.Equal(ECheckLicensesResponseType.Accepted, check.ResponseType);
        var feature = Assert.Single(check.FeaturesStatus);
        Assert.Equal("F1", feature.FeatureId);
        Assert.Equal(EFeatureCheckStatus.NotActivated, feature.Status);
    }

    [Fact]
    public async Task IsServiceOnline_IsTrueOnlyWhileTheServerListens()
    {
        var client = new ClmsClient(SERVER);
        await using (var server = await StartServerAsync())
        {
            Assert.True(await client.IsServiceOnline());
        }
        // After disposal nothing listens on the port any more, and the same client reports the
        // service offline.
        Assert.False(await client.IsServiceOnline());
    }

    [Fact]
    public async Task Login_WithNoServerListening_ReportsAConnectionError()
    {
        var response = await new ClmsClient(SERVER).Login("alice", "secret");

        Assert.Equal(EBasicResponseType.Failure, response.ResponseType);
        Assert.Equal("Connection error", response.ErrorMessage);
    }

    [Fact]
    public async Task TokenCalls_WithoutAToken_ThrowBeforeSending()
    {
        var client = new ClmsClient(SERVER);

        // No login was made, so each call that needs a token must throw an ArgumentException
        // without contacting the server.
        await Assert.ThrowsAnyAsync<ArgumentException>(() => client.RefreshToken());
        await Assert.ThrowsAnyAsync<ArgumentException>(() => client.CheckLicenses(new CheckLicensesRequest()));
        await Assert.ThrowsAnyAsync<ArgumentException>(() => client.RegisterComputer(new RegisterComputerRequest()));
    }

    [Fact]
    public void Constructor_RefusesAPortOtherThan7072()
    {
        // The constructor throws on a port other than 7072, so the port is fixed for every client.
        Assert.Throws<ArgumentException>(() => new ClmsClient("http://localhost:8080"));
    }
}
