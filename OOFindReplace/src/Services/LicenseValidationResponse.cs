/*
 * Two plain data holders for license results: a validation outcome with an optional message and
 * expiry date, and an activation outcome with error text and expiry date.
 */
using System;

namespace OOFindReplace.Services;

public class LicenseValidationResponse
{
    public bool IsValid { get; set; }
    public string? Message { get; set; }
    public DateTime? ExpirationDate { get; set; }
}

public class LicenseActivationResponse
{
    public bool IsSuccess { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Unlike the validation response, this date is not nullable, so an unset value reads as
    /// DateTime.MinValue rather than null.
    /// </summary>
    public DateTime ExpirationDate { get; set; }
}
