// Stand-in for OpenCvSharp4.Extensions' BitmapConverter, which NuGet does not serve here: only
// the two conversions the forms call. The pixels go through an in-memory BMP, since under mono
// GDI+ and OpenCV cannot share a JPEG library.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace OpenCvSharp.Extensions;

public static class BitmapConverter
{
    public static Bitmap ToBitmap(this Mat src)
    {
        Cv2.ImEncode(".bmp", src, out byte[] bmp);
        using var stream = new MemoryStream(bmp);
        using var decoded = new Bitmap(stream);
        // A copy, so the returned Bitmap does not depend on the stream staying open.
        return new Bitmap(decoded);
    }

    public static Mat ToMat(this Bitmap src)
    {
        using var stream = new MemoryStream();
        src.Save(stream, ImageFormat.Bmp);
        return Cv2.ImDecode(stream.ToArray(), ImreadModes.Color);
    }
}
