// Stand-in for the SharpShell library, which is not served here: the members ThumbnailHandler
// uses, and the two calls by which the host drives a thumbnail handler, as plain managed methods.
using System;
using System.Drawing;
using System.IO;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        FileExtension
    }

    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
        {
        }
    }

    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string displayName)
        {
        }
    }
}

namespace SharpShell.SharpThumbnailHandler
{
    public abstract class SharpThumbnailHandler
    {
        protected Stream SelectedItemStream { get; private set; }

        // The host hands over the selected file's stream.
        public void Initialize(Stream stream)
        {
            SelectedItemStream = stream;
        }

        // The host asks for a thumbnail of the given width; null means none.
        public Bitmap GetThumbnail(uint width)
        {
            return GetThumbnailImage(width);
        }

        protected abstract Bitmap GetThumbnailImage(uint width);
    }
}
