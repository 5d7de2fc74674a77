/*
 * Wraps the default camera and a Haar face detector for the forms. StartCaptureAsync reads frames
 * into one reused Mat and hands each frame to the processFrame callback. That callback calls
 * DetectFaces and RecognizeFace, and recognition itself is passed on to the DatabaseManager. Stop
 * or a cancelled token ends the loop, and Dispose releases the camera, the frame and the cascade.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System.Windows.Forms;
using System.IO;

namespace FaceRecognitionProject;

public class CameraManager : IDisposable
{
    private VideoCapture _capture;
    private Mat _frame;
    private CascadeClassifier _faceCascade;
    private bool _isRunning;
    private DatabaseManager _databaseManager;
    private PictureBox _pictureBox;
    private Action<string> _updateResultText;
    private Action<Mat> _processFrame;

    public CameraManager(DatabaseManager databaseManager, PictureBox pictureBox, Action<string> updateResultText, Action<Mat> processFrame)
    {
        _capture = new VideoCapture(0);
        _frame = new Mat();
        _faceCascade = new CascadeClassifier();
        // The cascade file is looked up next to the executable, not in the working directory.
        _faceCascade.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "haarcascade_frontalface_default.xml"));
        _databaseManager = databaseManager;
        _pictureBox = pictureBox;
        _updateResultText = updateResultText;
        _processFrame = processFrame;
    }

    public async Task StartCaptureAsync(CancellationToken cancellationToken)
    {
        _isRunning = true;
        while (_isRunning && !cancellationToken.IsCancellationRequested)
        {
            // Every read overwrites the same _frame, so a callback that keeps the Mat after its
            // call returns will see later frames; frames that fail to read are skipped.
            if (_capture.Read(_frame))
            {
                _processFrame(_frame);
            }
            await Task.Delay(30); // ~30 FPS
        }
    }

    public Rect[] DetectFaces(Mat frame)
    {
        using (var grayFrame = new Mat())
        {
            Cv2.CvtColor(frame, grayFrame, ColorConversionCodes.BGR2GRAY);
            Cv2.EqualizeHist(grayFrame, grayFrame);
            // The arguments are a scale step of 1.1 and at least 3 overlapping hits per face, and
            // boxes under 30x30 pixels are ignored; the returned rectangles are in full-frame
            // coordinates.
            return _faceCascade.DetectMultiScale(grayFrame, 1.1, 3, HaarDetectionTypes.DoCannyPruning, new Size(30, 30));
        }
    }

    public (string name, double confidence) RecognizeFace(Mat frame, Rect faceRect)
    {
        using var faceImage = new Mat(frame, faceRect);
        // The training images are single-channel, so the crop is converted to gray before
        // prediction.
        Cv2.CvtColor(faceImage, faceImage, ColorConversionCodes.BGR2GRAY);
        return _databaseManager.RecognizeFace(faceImage);
    }

    public void Stop()
    {
        _isRunning = false;
    }

    public void Dispose()
    {
        Stop();
        _capture?.Dispose();
        _frame?.Dispose();
        _faceCascade?.Dispose();
    }
}
