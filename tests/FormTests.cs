/*
 * Runs each real form with the picture on the stubbed camera and checks that its single text box
 * ends up naming the enrolled face. Both forms go through ResultTextOf, which returns the text
 * from the last timer tick.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FaceRecognitionProject.Tests;

public class FormTests
{
    /// <summary>
    /// Shows the form on its own UI thread with Grace on the camera and enrolled in FaceImages
    /// next to the assembly, until its result box names someone or 20 seconds pass.
    /// </summary>
    static string ResultTextOf(Func<Form> createForm)
    {
        string faceImages = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FaceImages");
        // Deleting first leaves Grace as the only enrolled face, whatever earlier runs left there.
        if (Directory.Exists(faceImages)) Directory.Delete(faceImages, true);
        Grace.Enrol(new DatabaseManager(faceImages));
        Grace.PlayOnCamera();

        string text = null;
        var ui = new Thread(() =>
        {
            Form form = createForm();
            DateTime deadline = DateTime.Now.AddSeconds(20);
            var poll = new System.Windows.Forms.Timer { Interval = 100 };
            poll.Tick += (sender, e) =>
            {
                text = form.Controls.OfType<TextBox>().Single().Text;
                // Closing the form ends Application.Run, so the thread finishes and Join returns.
                if (text.Contains("Recognized:") || DateTime.Now > deadline) form.Close();
            };
            poll.Start();
            Application.Run(form);
            poll.Dispose();
        });
        // Windows Forms needs a single-threaded apartment for its UI thread.
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        ui.Join();
        return text;
    }

    [Fact]
    public void MainFormRecognizesTheEnrolledFace()
    {
        Assert.StartsWith("Recognized: Grace (Confidence: ", ResultTextOf(() => new MainForm(showAddFaceButton: true)));
    }

    [Fact]
    public void FaceRecognitionPageRecognizesTheEnrolledFace()
    {
        Assert.StartsWith("Recognized: Grace (Confidence: ", ResultTextOf(() => new FaceRecognitionPage()));
    }
}
