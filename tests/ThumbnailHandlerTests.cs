/*
 * Checks which entry of a .var zip the thumbnail handler picks and how it scales it. Each package
 * is built in memory and passed through Initialize and then GetThumbnail, as the host does. The
 * resulting size and pixels are then read back. Candidate images differ in aspect ratio, so the
 * output size shows which entry was chosen.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace VAR.Tests
{
    public class ThumbnailHandlerTests
    {
        // Asks the handler, as the host does, for a thumbnail at width 256 of a package whose
        // entries with a size are images, red then blue, stored as PNG whatever their name
        // (libgdiplus reads its own JPEGs at 0 dpi).
        private static Bitmap Thumbnail(params (string Name, int Width, int Height)[] entries)
        {
            var package = new MemoryStream();
            // The archive is disposed before reading so its directory gets written; leaveOpen
            // keeps the package stream usable afterwards.
            using (var archive = new ZipArchive(package, ZipArchiveMode.Create, true))
            {
                foreach (var (name, width, height) in entries)
                {
                    using (var entryStream = archive.CreateEntry(name).Open())
                    {
                        if (width == 0)
                        {
                            // Entries without a size get one byte of content and no image.
                            entryStream.WriteByte((byte)'{');
                            continue;
                        }

                        var image = new Bitmap(width, height);
                        var graphic = Graphics.FromImage(image);
                        graphic.Clear(Color.Red);
                        // The rectangle starts at the midpoint and is clipped at the edge, so the
                        // left half stays red and the right half turns blue.
                        graphic.FillRectangle(Brushes.Blue, width / 2, 0, width, height);
                        image.Save(entryStream, ImageFormat.Png);
                    }
                }
            }

            package.Position = 0;
            var handler = new ThumbnailHandler();
            handler.Initialize(package);
            return handler.GetThumbnail(256);
        }

        [Fact]
        public void SceneImageIsScaledToFitTheWidth()
        {
            var thumbnail = Thumbnail(("Saves/scene/a/b.json", 0, 0), ("Saves/scene/a/b.png", 800, 400));

            // 800x400 scaled to width 256 gives height 400*256/800 = 128; x 10 lies left of the
            // midpoint 128, and x 245 lies right of it.
            Assert.Equal(new Size(256, 128), thumbnail.Size);
            Assert.Equal(Color.Red.ToArgb(), thumbnail.GetPixel(10, 64).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), thumbnail.GetPixel(245, 64).ToArgb());
        }

        [Fact]
        public void PatternOrderWinsOverEntryOrder()
        {
            // The clothing image, listed first, would scale to 256x512.
            var thumbnail = Thumbnail(
                ("Custom/Clothing/c.vac", 0, 0), ("Custom/Clothing/c.png", 400, 800),
                ("Saves/scene/s.json", 0, 0), ("Saves/scene/s.png", 800, 400));

            Assert.Equal(new Size(256, 128), thumbnail.Size);
        }

        [Fact]
        public void ImageExtensionOrderWinsOverEntryOrder()
        {
            // The PNG, listed first, would give 256x512, so 256x128 shows the JPG was taken.
            var thumbnail = Thumbnail(("Saves/scene/b.json", 0, 0), ("Saves/scene/b.png", 400, 800), ("Saves/scene/b.jpg", 800, 400));

            Assert.Equal(new Size(256, 128), thumbnail.Size);
        }

        [Theory]
        [InlineData("meta.json", "meta.png", 800)] // no entry matches a pattern
        [InlineData("Saves/scene/b.json", "Saves/scene/c.png", 800)] // the image has another base name
        [InlineData("Saves/scene/b.json", "Saves/scene/b.png", 1)] // the width truncates to zero
        public void NoThumbnail(string entry, string image, int width)
        {
            Assert.Null(Thumbnail((entry, 0, 0), (image, width, 1000)));
        }
    }
}
