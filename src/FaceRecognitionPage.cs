/*
 * Opens a window that shows the camera feed with detected faces boxed, and labels each face whose
 * score is above 20. Capture starts when the form loads and stops when the form closes.
 * ProcessFrame is the per-frame callback: it draws on the frame, appends a line to the text box
 * and pushes a bitmap copy to the picture box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace FaceRecognitionProject;
public class FaceRecognitionPage : Form
{
    private CameraManager _cameraManager;
    private DatabaseManager _databaseManager;
    private PictureBox _pictureBox;
    private TextBox _resultTextBox;
    private CancellationTokenSource _cts;

    public FaceRecognitionPage()
    {
        InitializeComponent();
        Load += FaceRecognitionPage_Load;
    }

    private async void FaceRecognitionPage_Load(object sender, EventArgs e)
    {
        await StartCapture();
    }

    private async Task StartCapture()
    {
        try
        {
            _cts = new CancellationTokenSource();
            await _cameraManager.StartCaptureAsync(_cts.Token);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex);
            MessageBox.Show("An error occurred: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Invoke moves the call to the UI thread when needed, and setting the caret to the end before
    /// scrolling keeps the newest line in view.
    /// </summary>
    private void UpdateResultText(string text)
    {
        if (InvokeRequired)
        {
            Invoke(new Action<string>(UpdateResultText), text);
        }
        else
        {
            _resultTextBox.AppendText(text + Environment.NewLine);
            _resultTextBox.SelectionStart = _resultTextBox.Text.Length;
            _resultTextBox.ScrollToCaret();
        }
    }

    private void InitializeComponent()
    {
        this.Text = "Face Recognition";
        this.Size = new System.Drawing.Size(800, 600);
        _pictureBox = new PictureBox
        {
            Dock = DockStyle.Left,
            SizeMode = PictureBoxSizeMode.Zoom,
            Width = this.ClientSize.Width - 200
        };
        this.Controls.Add(_pictureBox);

        _resultTextBox = new TextBox
        {
            Dock = DockStyle.Right,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Width = 200
        };
        this.Controls.Add(_resultTextBox);

        string databasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FaceImages");
        _databaseManager = new DatabaseManager(databasePath);
        _cameraManager = new CameraManager(_databaseManager, _pictureBox, UpdateResultText, ProcessFrame);
    }

    private void ProcessFrame(Mat frame)
    {
        Rect[] faces = _cameraManager.DetectFaces(frame);
        foreach (Rect face in faces)
        {
            Cv2.Rectangle(frame, face, Scalar.Blue, 2);
            (string name, double confidence) = _cameraManager.RecognizeFace(frame, face);
            // A line is appended for every frame in which a face passes, so the text grows
            // continuously while a known face is in view.
            if (confidence > 20)
            {
                UpdateResultText($"Recognized: {name} (Confidence: {confidence:F2}%)");
                // The label is drawn 10 pixels above the top edge of the box.
                Cv2.PutText(frame, $"{name} ({confidence:F2}%)", new OpenCvSharp.Point(face.X, face.Y - 10), 
                HersheyFonts.HersheySimplex, 0.9, Scalar.Blue, 2);
            }
        }

        UpdatePictureBox(frame);
    }

    private void UpdatePictureBox(Mat frame)
    {
        if (_pictureBox.InvokeRequired)
        {
            _pictureBox.Invoke(new Action(() => UpdatePictureBox(frame)));
        }
        else
        {
            // The previous bitmap is disposed before it is replaced, and ToBitmap creates a new
            // bitmap so the shared frame can be reused by the next read.
            _pictureBox.Image?.Dispose();
            _pictureBox.Image = frame.ToBitmap();
        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Dispose also stops the loop, so after this the loop ends at its next check rather than
        // reading from the released camera.
        _cts?.Cancel();
        _cameraManager?.Dispose();
        base.OnFormClosing(e);
    }
}
