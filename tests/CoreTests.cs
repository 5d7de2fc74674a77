/*
 * Runs the core pieces against one face picture: enrolling, saving, reloading and recognising in
 * the face store, detection and recognition through the camera manager, the capture loop feeding a
 * callback until cancelled, and the log line format. Each face test uses its own fresh temporary
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OpenCvSharp;
using Xunit;

namespace FaceRecognitionProject.Tests;

public class CoreTests
{
    [Fact]
    public void DatabaseManagerEnrolsSavesReloadsAndRecognizes()
    {
        string folder = Grace.TempFolder();
        var database = new DatabaseManager(folder);
        using (var anyFace = new Mat(100, 100, MatType.CV_8UC1, Scalar.All(128)))
        {
            // An empty store gives a fixed message and zero confidence.
            Assert.Equal(("No faces in database", 0.0), database.RecognizeFace(anyFace));
        }

        Grace.Enrol(database);
        // Single requires exactly one file; the pattern expects the name, an underscore, a
        // 36-character GUID and .jpg.
        string file = Path.GetFileName(Directory.GetFiles(folder).Single());
        Assert.Matches("^Grace_[0-9a-f-]{36}\\.jpg$", file);

        using Mat saved = Cv2.ImRead(Path.Combine(folder, file), ImreadModes.Grayscale);
        (string name, double confidence) = new DatabaseManager(folder).RecognizeFace(saved);
        Assert.Equal("Grace", name);
        Assert.True(confidence > 20, $"confidence {confidence}");
    }

    [Fact]
    public void CameraManagerDetectsOneFaceAndRecognizesIt()
    {
        var database = new DatabaseManager(Grace.TempFolder());
        Grace.Enrol(database);
        using var camera = new CameraManager(database, null, null, null);
        using Mat frame = Cv2.ImRead(Grace.Picture);

        Rect face = camera.DetectFaces(frame).Single();
        (string name, double confidence) = camera.RecognizeFace(frame, face);
        Assert.Equal("Grace", name);
        Assert.True(confidence > 20, $"confidence {confidence}");
    }

    [Fact]
    public async Task CaptureLoopHandsFramesOnUntilCancelled()
    {
        Grace.PlayOnCamera();
        int frames = 0;
        var cts = new CancellationTokenSource();
        // The stubbed camera repeats the one picture, so every frame has its size; the third frame
        // cancels.
        using var camera = new CameraManager(new DatabaseManager(Grace.TempFolder()), null, null, frame =>
        {
            Assert.Equal(new Size(512, 600), frame.Size());
            if (++frames == 3) cts.Cancel();
        });

        Task loop = camera.StartCaptureAsync(cts.Token);
        // Racing a 10-second delay makes a loop that never ends fail the assertion instead of
        // hanging the test.
        Assert.Same(loop, await Task.WhenAny(loop, Task.Delay(10000)));
        Assert.Equal(3, frames);
    }

    [Fact]
    public void LoggerAppendsLevelAndMessage()
    {
        string marker = Guid.NewGuid().ToString();
        Logger.Log("started " + marker);
        Logger.LogError(new InvalidOperationException("failed " + marker));

        // The GUID marker picks out this run's lines from whatever the file already held.
        string log = File.ReadAllText("app_log.txt");
        Assert.Contains("[Info] - started " + marker, log);
        Assert.Contains("[Error] - Error: failed " + marker, log);
    }
}
