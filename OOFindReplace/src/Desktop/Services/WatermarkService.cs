/*
 * Stamps a trial watermark onto encoded image bytes unless ActivationState.IsActivated is true.
 * The bytes are decoded to a Bitmap and its metadata items are captured, and indexed 8-bit images
 * are converted to 32-bit ARGB. AddWatermarkToBitmap then draws a translucent white veil with
 * centred black text sized to the width. The result is re-encoded in a format picked from the file
 * name's extension, with the captured metadata written back. Any exception during decoding or
 * drawing returns the input array unchanged.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using OOFindReplace.DocumentProcessing.Services;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace OOFindReplace.Desktop.Services;

    public class WatermarkService : IWatermarkService
    {
        public byte[] AddTrialWatermark(byte[] imageData, string fileName)
        {
            try
            {
                // Check if app is activated
                if (ActivationState.IsActivated)
                {
                    return imageData; // Return original image without watermark (no logging)
                }

                // The stream must stay open as long as the Bitmap decoded from it, which the
                // paired using declarations ensure.
                using var originalStream = new MemoryStream(imageData);
                using var originalBitmap = new Bitmap(originalStream);
                
                // Store all original EXIF properties before processing
                var originalPropertyItems = originalBitmap.PropertyItems;
                
                // Check orientation
                foreach (var prop in originalPropertyItems)
                {
                    if (prop.Id == 0x0112 && prop.Value != null && prop.Value.Length > 0)
                    {
                        var orientationValue = prop.Value[0];
                    }
                }
                
                // Check the original pixel format
                if (originalBitmap.PixelFormat == PixelFormat.Format8bppIndexed)
                {
                    // Graphics.FromImage throws on indexed pixel formats, so an 8bpp palette image
                    // is first copied to 32bpp ARGB; the metadata taken from the original goes
                    // along with the copy.
                    using var clonedBitmap = originalBitmap.Clone(new Rectangle(0, 0, originalBitmap.Width, originalBitmap.Height), PixelFormat.Format32bppArgb);
                    return AddWatermarkToBitmap(clonedBitmap, fileName, originalPropertyItems);
                }
                
                return AddWatermarkToBitmap(originalBitmap, fileName, originalPropertyItems);
            }
            catch (Exception)
            {
                // If watermark fails, return original image
                return imageData;
            }
        }
        
        private byte[] AddWatermarkToBitmap(Bitmap bitmap, string fileName, PropertyItem[]? originalProperties = null)
        {
            var width = bitmap.Width;
            var height = bitmap.Height;
            
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                
                var fontSize = 120;
                int minSize = 6;
                int maxSize = 500;
                // Binary search over point sizes 6 to 500 for the largest size whose measured
                // width stays within 95% of the image width; only width is tested. If even 6 is
                // too wide, bestSize stays 6. Example: a 1000-pixel-wide image gives a 950 limit,
                // the first probe is (6+500)/2 = 253, and a too-wide result narrows the range to
                // 6..252 with the next probe at 129.
                int bestSize = minSize;
                string watermarkText = "Trial Version";
                
                // Binary search for the largest font size that fits
                while (minSize <= maxSize)
                {
                    int midSize = (minSize + maxSize) / 2;
                    using (var testFont = new Font("Arial", midSize, FontStyle.Bold))
                    {
                        var testSize = graphics.MeasureString(watermarkText, testFont);
                        
                        if (testSize.Width <= width * 0.95)
                        {
                            bestSize = midSize;
                            minSize = midSize + 1;
                        }
                        else
                        {
                            maxSize = midSize - 1;
                        }
                    }
                }
                
                fontSize = bestSize;
                
                using (var font = new Font("Arial", fontSize, FontStyle.Bold))
                {   
                    var format = new StringFormat
                    {
                        Alignment = StringAlignment.Center,
                        LineAlignment = StringAlignment.Center
                    };
                    
                    // Draw white semi-transparent background
                    var veilColor = Color.FromArgb(128, 255, 255, 255); // 50% opacity white
                    var textColor = Color.Black;
                    
                    // Draw white background rectangle for the entire image
                    var backgroundRect = new Rectangle(0, 0, width, height);
                    
                    using (var backgroundBrush = new SolidBrush(veilColor))
                    {
                        // The veil covers the whole image at alpha 128 of 255, lightening it so
                        // the black text stays readable on any background.
                        graphics.FillRectangle(backgroundBrush, backgroundRect);
                    }
                    
                    // Draw black text on white background using the same rectangle
                    using (var textBrush = new SolidBrush(textColor))
                    {
                        // Drawing into the full-image rectangle with centre alignment on both axes
                        // places the text in the middle.
                        graphics.DrawString(watermarkText, font, textBrush, backgroundRect, format);
                    }
                }
            }

            using var memoryStream = new MemoryStream();
            
            // A name with no extension gives an empty string; it and any unlisted extension map to
            // PNG. The output format therefore follows the file name, not the decoded data.
            var extension = Path.GetExtension(fileName)?.ToLowerInvariant();
            var imageFormat = extension switch
            {
                ".jpg" or ".jpeg" => ImageFormat.Jpeg,
                ".png" => ImageFormat.Png,
                ".gif" => ImageFormat.Gif,
                ".bmp" => ImageFormat.Bmp,
                _ => ImageFormat.Png
            };
            
            // Apply original EXIF properties to preserve orientation and other metadata
            if (originalProperties != null && originalProperties.Length > 0)
            {
                foreach (var property in originalProperties)
                {
                    try
                    {
                        // Each item is set on its own so one rejected item does not stop the rest
                        // from being restored.
                        bitmap.SetPropertyItem(property);
                    }
                    catch (Exception)
                    {
                        // Skip properties that can't be set (no logging)
                    }
                }
            }
            
            bitmap.Save(memoryStream, imageFormat);
            
            return memoryStream.ToArray();
        }
    }
