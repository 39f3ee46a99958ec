using ExisOne.Client.V1.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OOFindReplace.Services
{
    /// <summary>
    /// Result of license validation including expiration status
    /// </summary>
    public class LicenseValidationInfo
    {
        /// <summary>
        /// Whether the license validation was successful (locally verified)
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Whether the license is in trial mode
        /// </summary>
        public bool IsTrialMode { get; set; }

        /// <summary>
        /// Whether the trial has expired
        /// </summary>
        public bool IsTrialExpired { get; set; }

        /// <summary>
        /// Expiration date of the license
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// Status message from validation
        /// </summary>
        public string? Status { get; set; }
    }

    /// <summary>
    /// Result of license activation
    /// </summary>
    public class LicenseActivationResult
    {
        /// <summary>
        /// Whether the activation was successful
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message if activation failed
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// The serial number activated
        /// </summary>
        public string? SerialNumber { get; set; }

        /// <summary>
        /// License expiration date
        /// </summary>
        public DateTime? ExpirationDate { get; set; }
    }

    /// <summary>
    /// Response from the trial server when retrieving license details
    /// </summary>
    public class TrialServerResponse
    {
        /// <summary>
        /// Whether the server request was successful
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Whether the license is valid
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Status message from server
        /// </summary>
        public string? Status { get; set; }

        /// <summary>
        /// Expiration date of the license
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// Server version for feature discovery
        /// </summary>
        public string? ServerVersion { get; set; }

        /// <summary>
        /// Minimum client version required for this server
        /// </summary>
        public string? MinVersion { get; set; }

        /// <summary>
        /// List of supported feature names
        /// </summary>
        public string[]? Features { get; set; }

        /// <summary>
        /// Error message if request failed
        /// </summary>
        public string? ErrorMessage { get; set; }
    }

    /// <summary>
    /// License details retrieved from secure storage
    /// </summary>
    public class LicenseDetails
    {
        /// <summary>
        /// Email address associated with the license
        /// </summary>
        public string Email { get; set; } = string.Empty;

        /// <summary>
        /// Activation key used for activation
        /// </summary>
        public string ActivationKey { get; set; } = string.Empty;

        /// <summary>
        /// Hardware ID of the activated device
        /// </summary>
        public string HardwareId { get; set; } = string.Empty;

        /// <summary>
        /// Date when the license was activated
        /// </summary>
        public DateTime ActivationDate { get; set; }

        /// <summary>
        /// Date when the license expires
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Masked activation key for display purposes
        /// </summary>
        public string MaskedActivationKey
        {
            // Keys of 8 characters or fewer are shown in full, because masking them would reveal
            // nearly every character anyway.
            get
            {
                if (ActivationKey.Length <= 8)
                    return ActivationKey;

                // For a 20-character key this shows the first 4, "...", and the last 4 characters,
                // 11 characters in all.
                return ActivationKey.Substring(0, 4) + "..." + ActivationKey.Substring(ActivationKey.Length - 4);
            }
        }

        /// <summary>
        /// Truncated hardware ID for display purposes
        /// </summary>
        public string TruncatedHardwareId
        {
            // Ids of 16 characters or fewer are shown unchanged.
            get
            {
                if (HardwareId.Length <= 16)
                    return HardwareId;

                // For a 40-character id this keeps 8 characters at each end around "...", giving
                // 19 characters.
                return HardwareId.Substring(0, 8) + "..." + HardwareId.Substring(HardwareId.Length - 8);
            }
        }
    }
}
