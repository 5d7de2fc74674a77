using System;
using System.IO;
using OpenCvSharp;
using Xunit;

// The tests share CAMERA_FRAMES, the working directory's log and the FaceImages folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FaceRecognitionProject.Tests;

/// <summary>The face picture the tests use, and a camera folder that plays it.</summary>
static class Grace
{
    public const string Picture = "/usr/share/matplotlib/mpl-data/sample_data/grace_hopper.jpg";

    public static string TempFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static void PlayOnCamera()
    {
        string folder = TempFolder();
        File.Copy(Picture, Path.Combine(folder, "grace_hopper.jpg"));
        Environment.SetEnvironmentVariable("CAMERA_FRAMES", folder);
    }

    /// <summary>Detects the face as the program does and enrols it, grey, under "Grace".</summary>
    public static void Enrol(DatabaseManager database)
    {
        using var camera = new CameraManager(database, null, null, null);
        using Mat frame = Cv2.ImRead(Picture);
        using Mat face = new Mat(frame, camera.DetectFaces(frame)[0]);
        Cv2.CvtColor(face, face, ColorConversionCodes.BGR2GRAY);
        database.AddFace("Grace", face);
    }
}
