using System;
using System.Windows.Forms;

namespace FaceRecognitionProject;

static class Program
{
    [STAThread]
    static void Main()
    {
        // High DPI mode must be set before any window is created, so it comes first.
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // Runs the enrolment-enabled form; the message loop lasts until it closes.
        Application.Run(new MainForm(showAddFaceButton: true));
    }
}
