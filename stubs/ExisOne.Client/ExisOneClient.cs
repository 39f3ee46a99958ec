// Stands in for the ExisOne licence SDK client and its licence server. No server is reachable here:
// every server call fails as an unreachable server does (HttpRequestException), and offline
// validation accepts no code, because the code format and signing key are not in the tree.
using System.Security.Cryptography;
using System.Text;
using ExisOne.Client.V1.Models;

namespace ExisOne.Client;

public class ExisOneClientOptions
{
    public string BaseUrl { get; set; } = string.Empty;
    public string AccessToken { get; set; } = string.Empty;
    public string OfflinePublicKey { get; set; } = string.Empty;
}

public class ExisOneClient
{
    private readonly ExisOneClientOptions _options;

    public ExisOneClient(ExisOneClientOptions options)
    {
        _options = options;
    }

    public string GetVersion() =>
        typeof(ExisOneClient).Assembly.GetName().Version?.ToString() ?? "0.0.0";

    /// <summary>Hardware id of this machine: a hash of its machine id, host name and processor count.</summary>
    public string GenerateHardwareId()
    {
        var machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : string.Empty;
        var source = $"{machineId}|{Environment.MachineName}|{Environment.ProcessorCount}|{Environment.OSVersion.Platform}";
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(source));
        return Convert.ToHexString(hash, 0, 16);
    }

    /// <summary>Offline codes cannot be verified here: every code is refused.</summary>
    public OfflineValidationResult ValidateOffline(string activationCode, string hardwareId) =>
        new() { IsValid = false };

    public async Task<(bool isValid, string? status, DateTime? expirationDate, string[]? features, string? serverVersion, string? minimumRequiredVersion)>
        ValidateAsync(string hardwareId, string productName, string? activationKey, string version)
    {
        await Unreachable();
        return default;
    }

    public async Task<ActivationResult> ActivateAsync(string activationKey, string email, string hardwareId, string productName, string version)
    {
        await Unreachable();
        return new ActivationResult();
    }

    public async Task<DeactivationResult> DeactivateSmartAsync(string activationKey, string hardwareId, string productName)
    {
        await Unreachable();
        return new DeactivationResult();
    }

    public async Task SendSupportTicketAsync(string productName, string email, string subject, string message)
    {
        await Unreachable();
    }

    private async Task Unreachable()
    {
        await Task.Yield();
        var host = Uri.TryCreate(_options.BaseUrl, UriKind.Absolute, out var uri) ? uri.Host : _options.BaseUrl;
        throw new HttpRequestException(HttpRequestError.ConnectionError,
            $"The licence server ({host}) could not be reached.");
    }
}
