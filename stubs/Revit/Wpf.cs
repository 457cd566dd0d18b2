// Stand-in for the few WPF types that src/ names (PresentationCore): an image source that reads the file it names,
// so a missing icon fails as it would in Revit.
using System;
using System.IO;

namespace System.Windows.Media
{
    public class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { File.ReadAllBytes(uriSource.LocalPath); }
    }
}

namespace System.Windows.Controls { internal class Placeholder { } }
