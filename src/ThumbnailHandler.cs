/*
 * Produces Explorer thumbnails for .var files by reading the selected item's stream as a zip
 * archive and using an image stored beside a known content file. GetThumbnailImage passes the
 * shell's stream and requested size to GenerateThumbnailImage. That method tries each glob in
 * Patterns in order and takes the first matching entry that has a sibling file with an image
 * extension. It scales that image to fit a width-by-width square, or returns null when no such
 * pair exists.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using SharpShell.Attributes;
using SharpShell.SharpThumbnailHandler;
using System.Drawing.Drawing2D;
using GlobExpressions;

namespace VAR
{
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.FileExtension, ".var")]
    [DisplayName("VAR Preview Handler")]
    [Obsolete]
    public class ThumbnailHandler : SharpThumbnailHandler
    {
        /// <summary>
        /// Order matters: for each matched entry, .jpg is probed first, then .jpeg, .png and .tif.
        /// </summary>
        private static string[] ImageExtensionNames = { ".jpg", ".jpeg", ".png", ".tif" };

        /// <summary>
        /// Earlier patterns take precedence because the search stops at the first hit, so a scene's
        /// image wins over any preset's image.
        /// </summary>
        private static string[] Patterns =
        {
            "Saves/scene/**/*.json", // Scene
            "Saves/Person/{full,appearance}/**/*.json", // Person preset
            "Custom/Person/*.vap", // Look Preset
            "Custom/**/*.vap", // Pose Preset
            "Custom/**/*.vac", // Clothes Preset
            "Custom/**/*.vam", // Hair Preset
            "Custom/**/*.duf", // Morph
            "Custom/Assets/**/*.assetbundle", // Asset
            "Saves/Person/pose/**/*.json", // Pose
        };

        private static Bitmap ResizeImage(Image image, int width, int height)
        {
            // Catches zero sizes, which ReadZipEntryAndResizeAsBitmap produces when truncation
            // shrinks a very thin image's short side below one pixel.
            if (width <= 0 || height <= 0 || image == null)
            {
                return null;
            }

            var destImage = new Bitmap(width, height);
            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphic = Graphics.FromImage(destImage))
            {
                graphic.CompositingMode = CompositingMode.SourceCopy;
                graphic.CompositingQuality = CompositingQuality.HighQuality;
                graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphic.SmoothingMode = SmoothingMode.HighQuality;
                graphic.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphic.Clear(Color.White);
                graphic.DrawImage(image, 0, 0, width, height);
            }

            return destImage;
        }

        private static Bitmap ReadZipEntryAndResizeAsBitmap(ZipArchiveEntry entry, UInt32 width)
        {
            using (var stream = entry.Open())
            using (var image = Image.FromStream(stream))
            {
                // Example: width 256 and a 1024x512 image give ratio min(0.25, 0.5) = 0.25, so the
                // result is 256x128 with its aspect kept.
                var ratio = Math.Min((float)width / image.Width, (float)width / image.Height);
                var newWidth = (int)(image.Width * ratio);
                var newHeight = (int)(image.Height * ratio);
                return ResizeImage(image, newWidth, newHeight);
            }
        }

        private static Bitmap GenerateThumbnailImage(Stream varFileStream, UInt32 width)
        {
            ZipArchive zipArchive = new ZipArchive(varFileStream, ZipArchiveMode.Read);
            foreach (var pattern in Patterns)
            {
                var glob = new Glob(pattern);
                foreach (var entry in zipArchive.Entries)
                {
                    if (glob.IsMatch(entry.FullName))
                    {
                        foreach (var extensionName in ImageExtensionNames)
                        {
                            // ChangeExtension replaces only the last extension, so
                            // "Saves/scene/a.json" is probed as "Saves/scene/a.jpg" and so on,
                            // using an exact GetEntry lookup.
                            var imagePath = Path.ChangeExtension(entry.FullName, extensionName);
                            var imageEntry = zipArchive.GetEntry(imagePath);
                            if (imageEntry != null)
                            {
                                // show which file is used for previewing
                                Console.WriteLine(" => " + imageEntry.FullName);

                                // The first image found ends the whole search across all patterns
                                // and entries.
                                return ReadZipEntryAndResizeAsBitmap(imageEntry, width);
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The requested width is the edge of a square, so the returned bitmap may be shorter along
        /// one side.
        /// </summary>
        protected override Bitmap GetThumbnailImage(uint width)
        {
            return GenerateThumbnailImage(SelectedItemStream, width);
        }
    }
}
