// Stands in for the result types of the ExisOne licence SDK (namespace ExisOne.Client.V1.Models).
namespace ExisOne.Client.V1.Models;

public class OfflineValidationResult
{
    public bool IsValid { get; set; }
    public bool IsExpired { get; set; }
    public bool HardwareMismatch { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public string[]? Features { get; set; }
}

public class ActivationResult
{
    public bool Success { get; set; }
    public string? ErrorCode { get; set; }
    public string? ErrorMessage { get; set; }
    public string? MinimumRequiredVersion { get; set; }
}

public class DeactivationResult
{
    public bool Success { get; set; }
    public bool ServerNotified { get; set; }
}
