/*
 * Main window that shows the live camera feed with faces boxed and reports the first recognition
 * scoring above 10 in the side text box. When built with showAddFaceButton, it also lets the user
 * enroll a face from the displayed image. Capture starts when the form loads and runs until it
 * closes. ProcessFrame is the per-frame callback given to CameraManager, and AddFaceButton_Click
 * reads back the bitmap that UpdatePictureBox last set.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using Point = System.Drawing.Point;

namespace FaceRecognitionProject;

public class MainForm : Form
{
    private CameraManager _cameraManager;
    private DatabaseManager _databaseManager;
    private PictureBox _pictureBox;
    private TextBox _resultTextBox;
    private Button _leftButton;
    private Button _rightButton;
    private CancellationTokenSource _cts;
    /// <summary>
    /// The value is set in the constructor before InitializeComponent, which reads it to choose the
    /// left button's text and whether it gets a click handler.
    /// </summary>
    private bool _showAddFaceButton;

    [DllImport("avicap32.dll", EntryPoint = "capCreateCaptureWindowA")]
    private static extern IntPtr capCreateCaptureWindow(string lpszWindowName, int dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hwndParent, int nID);

    /// <summary>
    /// Set after the first reported recognition and never cleared, so each form instance writes
    /// only one result line.
    /// </summary>
    bool _namesPrinted = false;

    public MainForm(bool showAddFaceButton)
    {
        _showAddFaceButton = showAddFaceButton;
        InitializeComponent();
        Load += MainForm_Load;
    }

    private async void MainForm_Load(object sender, EventArgs e)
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
            MessageBox.Show($"An error occurred: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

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
        this.Text = "Face Recognition App";
        this.Size = new System.Drawing.Size(800, 600);
        _pictureBox = new PictureBox
        {
            Dock = DockStyle.Fill,
            SizeMode = PictureBoxSizeMode.Zoom
        };
        this.Controls.Add(_pictureBox);

        _resultTextBox = new TextBox
        {
            Dock = DockStyle.Right,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Width = 200,
        };
        this.Controls.Add(_resultTextBox);

        _leftButton = new Button
        {
            Text = _showAddFaceButton ? "Add Face" : "OK",
            Size = new System.Drawing.Size(100, 30)
        };
        _leftButton.Location = new Point(10, this.ClientSize.Height - _leftButton.Height - 10);
        if (_showAddFaceButton)
        {
            _leftButton.Click += AddFaceButton_Click;
        }
        this.Controls.Add(_leftButton);

        _rightButton = new Button
        {
            Text = "Cancel",
            Size = new System.Drawing.Size(100, 30)
        };
        _rightButton.Location = new Point(this.ClientSize.Width - _rightButton.Width - 220, this.ClientSize.Height - _rightButton.Height - 10);
        _rightButton.Click += CancelButton_Click;
        this.Controls.Add(_rightButton);

        _leftButton.BringToFront();
        _rightButton.BringToFront();

        this.Resize += MainForm_Resize;

        string databasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FaceImages");
        _databaseManager = new DatabaseManager(databasePath);
        _cameraManager = new CameraManager(_databaseManager, _pictureBox, UpdateResultText, ProcessFrame);
    }

    private void MainForm_Resize(object sender, EventArgs e)
    {
        _leftButton.Location = new Point(10, this.ClientSize.Height - _leftButton.Height - 10);
        // The buttons are not anchored, so they are moved on every resize; the extra 220 on the
        // right keeps Cancel clear of the 200-pixel text box.
        _rightButton.Location = new Point(this.ClientSize.Width - _rightButton.Width - 220, this.ClientSize.Height - _rightButton.Height - 10);
    }

    private void ProcessFrame(Mat frame)
    {
        Rect[] faces = _cameraManager.DetectFaces(frame);
        foreach (Rect face in faces)
        {
            Cv2.Rectangle(frame, face, Scalar.Blue, 2);
            (string name, double confidence) = _cameraManager.RecognizeFace(frame, face);
            // A score of 10 corresponds to an LBPH distance of 90.
            if (confidence > 10 && !_namesPrinted)
            {
                UpdateResultText($"Recognized: {name} (Confidence: {confidence:F2}%)");
                _namesPrinted = true;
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
            _pictureBox.Image?.Dispose();
            _pictureBox.Image = frame.ToBitmap();
        }
    }

    private void AddFaceButton_Click(object sender, EventArgs e)
    {
        // The displayed image is what gets enrolled, so nothing can be added before the first
        // frame has been shown.
        if (_pictureBox.Image == null)
        {
            MessageBox.Show("No image captured. Please wait for the camera to start.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        string name = Microsoft.VisualBasic.Interaction.InputBox("Enter the name for this face:", "Add Face");
        if (string.IsNullOrWhiteSpace(name)) return;

        using Mat frame = ((Bitmap)_pictureBox.Image).ToMat();
        Rect[] faces = _cameraManager.DetectFaces(frame);
        if (faces.Length == 0)
        {
            MessageBox.Show("No face detected in the current frame.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        Rect faceRect = faces[0]; // Use the first detected face
        using Mat faceImage = new Mat(frame, faceRect);
        // The crop is converted to gray to match the single-channel training images; AddFace then
        // resizes it to 100x100, saves it and retrains.
        Cv2.CvtColor(faceImage, faceImage, ColorConversionCodes.BGR2GRAY);
        _databaseManager.AddFace(name, faceImage);
        MessageBox.Show($"Face added for {name}", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        _cts?.Cancel();
        // Dispose also stops the loop, so the loop ends at its next check rather than reading from
        // the released camera.
        _cameraManager?.Dispose();
        base.OnFormClosing(e);
    }
}
