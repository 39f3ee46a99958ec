/*
 * Holds app-wide static settings: an activation flag that starts false until something sets it,
 * and watermark text, font, size, opacity and rotation defaults that any caller can overwrite.
 */
namespace OOFindReplace;

public static class ActivationState
{
    public static bool IsActivated { get; set; }
}

public static class TrialModeConfig
{
    public static string WatermarkText { get; set; } = "trial-watermark.example";
    public static string WatermarkFontFamily { get; set; } = "Arial";
    public static float WatermarkFontSize { get; set; } = 24f;
    public static float WatermarkOpacity { get; set; } = 0.7f;
    public static float WatermarkRotationAngle { get; set; } = -45f;
}
