/*
 * Checks the licence manager's certificate loading, its server-address rule, the stored user
 * settings and the stored sign-in token. The two private static methods are reached through
 * reflection. The settings and token tests each work in the data folder of a freshly named
 * ApplicationInfo, and Dispose deletes the parent of that folder with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Vallarix.LMS.LicenseManagement.Models;
using Vallarix.LMS.LicenseManagement.ViewModels;
using Vallarix.LMS.WebService.Client;
using Xunit;

namespace Security.Tests;

/// <summary>
/// The trusted certificates, the stored settings and sign-in token; each test has its own data folder and removes it.
/// </summary>
public sealed class LicenseManagementTests : IDisposable
{
    /// <summary>
    /// The random GUID gives each test instance its own name, so no test reads files written by
    /// another.
    /// </summary>
    private readonly ApplicationInfo m_appInfo = new("SecurityTests-" + Guid.NewGuid().ToString("N"), "App");

    public void Dispose()
    {
        // The whole parent of DataFolder is deleted, not just DataFolder, and only if it exists,
        // because tests that write nothing leave no folder.
        var vendorFolder = Path.GetDirectoryName(m_appInfo.DataFolder)!;
        if (Directory.Exists(vendorFolder))
        {
            Directory.Delete(vendorFolder, true);
        }
    }

    [Fact]
    public void LicenseStore_LoadsAllFourCertificatesFromTheBuiltAssembly()
    {
        // The store's own loader, as its constructor calls it; the constructor itself needs WMI.
        var loadCertificates = typeof(LicenseStore).GetMethod("LoadCertificates", BindingFlags.NonPublic | BindingFlags.Static)!;

        // The invoke passes a null target and no arguments, because the loader is static and takes
        // no parameters.
        var certificates = ((IEnumerable<X509Certificate2>)loadCertificates.Invoke(null, null)!).ToList();

        // Counting distinct thumbprints means a certificate loaded twice counts once, so four
        // distinct certificates must be present.
        Assert.Equal(4, certificates.Select(c => c.Thumbprint).Distinct().Count());
    }

    [Fact]
    public void ServerConnection_AcceptsOnlyAServerThatTheClientTakes()
    {
        // The sign-in dialog's own rule, as its Connect command and server field read it.
        var validateServer = typeof(ServerConnectionVM).GetMethod("ValidateServer", BindingFlags.NonPublic | BindingFlags.Static)!;

        // ValidateServer returns null for an acceptable address and an error text otherwise. Port
        // 8443 is checked against both the dialog rule and the client constructor, so the two have
        // to agree.
        Assert.Null(validateServer.Invoke(null, ["licensing.example:7072"]));
        Assert.Throws<ArgumentException>(() => new ClmsClient("licensing.example:8443"));
        Assert.Equal("Invalid server port", validateServer.Invoke(null, ["licensing.example:8443"]));
    }

    [Fact]
    public void UserConfiguration_WithoutFile_UsesDefaults()
    {
        var config = new UserConfiguration(m_appInfo);

        Assert.Equal(string.Empty, config.Username);
        Assert.Equal("license-server.example", config.ServerUrl);
    }

    [Fact]
    public void UserConfiguration_Save_IsReadBackByANewInstance()
    {
        var config = new UserConfiguration(m_appInfo) { Username = "alice", ServerUrl = "localhost:7072" };
        config.Save();

        var reread = new UserConfiguration(m_appInfo);
        Assert.Equal("alice", reread.Username);
        Assert.Equal("localhost:7072", reread.ServerUrl);
    }

    [Fact]
    public void UserConfiguration_FileHoldingNull_Throws()
    {
        // The file holds the JSON literal null, which the constructor rejects with
        // InvalidDataException.
        WriteConfigFile("null");

        Assert.Throws<InvalidDataException>(() => new UserConfiguration(m_appInfo));
    }

    [Fact]
    public void UserConfiguration_FileWithoutServerUrl_FallsBackToTheDefaultServer()
    {
        // A file that sets only Username keeps that value and takes the default for the missing
        // ServerUrl.
        WriteConfigFile("{\"Username\":\"bob\"}");

        var config = new UserConfiguration(m_appInfo);
        Assert.Equal("bob", config.Username);
        Assert.Equal("license-server.example", config.ServerUrl);
    }

    [Fact]
    public void AuthToken_KeepsAValueAndForgetsItWhenSetToNull()
    {
        // Setting Value stores it, because a separate new instance reads it back.
        new AuthToken(m_appInfo).Value = "token-1";
        var reread = new AuthToken(m_appInfo);
        Assert.Equal("token-1", reread.Value);
        Assert.True(reread.IsValid);

        // Setting Value to null removes the stored token, so a fresh instance is no longer valid.
        reread.Value = null;
        Assert.False(new AuthToken(m_appInfo).IsValid);
    }

    private void WriteConfigFile(string text)
    {
        Directory.CreateDirectory(m_appInfo.DataFolder);
        File.WriteAllText(Path.Combine(m_appInfo.DataFolder, "UserConfig.json"), text);
    }
}
