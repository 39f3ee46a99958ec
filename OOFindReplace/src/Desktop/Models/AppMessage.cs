/*
 * Holds one timestamped message with a type, text, source and optional link. From the type it
 * derives an emoji label, a hex colour string and a formatted time for display. Each constructor
 * stamps the local time at creation, and only the four-argument one sets ClickUrl, which
 * IsClickable depends on.
 */
namespace OOFindReplace.Desktop.Models;

    public class AppMessage
    {
        public DateTime Timestamp { get; set; }

        public AppMessageType MessageType { get; set; }

        public string Message { get; set; } = string.Empty;

        public string Source { get; set; } = string.Empty;

        public string? ClickUrl { get; set; }

        // Computed property to check if message is clickable
        public bool IsClickable => !string.IsNullOrEmpty(ClickUrl);

        public string MessageTypeDisplay
        {
            get
            {
                return MessageType switch
                {
                    AppMessageType.Information => "ℹ\uFE0F Info",
                    AppMessageType.Warning => "⚠\uFE0F Warning", 
                    AppMessageType.Error => "❌ Error",
                    _ => "Info"
                };
            }
        }

        public string MessageColor
        {
            get
            {
                // Returned as #RRGGBB text; unlisted type values get white.
                return MessageType switch
                {
                    AppMessageType.Information => "#4CAF50",
                    AppMessageType.Warning => "#FF9800",
                    AppMessageType.Error => "#F44336",
                    _ => "#FFFFFF"
                };
            }
        }

        /// <summary>
        /// Uses a 24-hour clock with zero-padded fields, applied to the local time stored at
        /// construction unless Timestamp was set later.
        /// </summary>
        public string FormattedTimestamp => Timestamp.ToString("yyyy-MM-dd HH:mm:ss");

        public AppMessage()
        {
            Timestamp = DateTime.Now;
        }

        public AppMessage(AppMessageType type, string message, string source = "")
        {
            Timestamp = DateTime.Now;
            MessageType = type;
            Message = message;
            Source = source;
        }

        public AppMessage(AppMessageType type, string message, string source, string clickUrl)
        {
            Timestamp = DateTime.Now;
            MessageType = type;
            Message = message;
            Source = source;
            ClickUrl = clickUrl;
        }
    }
