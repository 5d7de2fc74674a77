// Stands in for the camera (OpenCvSharp.VideoCapture) where the OS isn't Windows: it plays the
// .jpg and .png files of the folder named by CAMERA_FRAMES, in name order, one per Read, over
// and over. With no such folder or no pictures, Read returns false as a camera with no picture.
using System;
using System.IO;
using System.Linq;
using OpenCvSharp;

namespace FaceRecognitionProject;

public class VideoCapture : IDisposable
{
    private readonly string[] _files;
    private int _next;

    public VideoCapture(int index)
    {
        string folder = Environment.GetEnvironmentVariable("CAMERA_FRAMES");
        _files = Directory.Exists(folder)
            ? Directory.GetFiles(folder)
                .Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal).ToArray()
            : new string[0];
    }

    public bool Read(Mat frame)
    {
        if (_files.Length == 0) return false;
        using Mat picture = Cv2.ImRead(_files[_next++ % _files.Length], ImreadModes.Color);
        picture.CopyTo(frame);
        return !frame.Empty();
    }

    public void Dispose()
    {
    }
}
