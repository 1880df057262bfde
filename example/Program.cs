// Does the host's (Explorer's) part: hands a .var file's stream to the thumbnail handler and
// saves the thumbnail it returns as PNG.
using System;
using System.Drawing.Imaging;
using System.IO;

namespace VAR.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: VAR.Example.exe <package.var> <width> <thumbnail.png>");
                return 2;
            }

            var handler = new ThumbnailHandler();
            using (var stream = File.OpenRead(args[0]))
            {
                handler.Initialize(stream);
                var thumbnail = handler.GetThumbnail(uint.Parse(args[1]));
                if (thumbnail == null)
                {
                    Console.Error.WriteLine("no thumbnail");
                    return 1;
                }

                thumbnail.Save(args[2], ImageFormat.Png);
                Console.WriteLine(thumbnail.Width + "x" + thumbnail.Height);
                return 0;
            }
        }
    }
}
