using System;
using System.Windows.Forms;

namespace FaceRecognitionProject;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
#if NET // .NET Framework 4.8 has no SetHighDpiMode
        // High DPI mode must be set before any window is created, so it comes first.
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // Runs the enrolment-enabled form, or with --page the live labelling window; the message
        // loop lasts until it closes.
        Application.Run(args.Length > 0 && args[0] == "--page" ? new FaceRecognitionPage() : new MainForm(showAddFaceButton: true));
    }
}
