/*
 * Writes timestamped, level-tagged lines to the console and appends them to a log file.
 */
using System;
using System.IO;

namespace FaceRecognitionProject;

public static class Logger
{
    /// <summary>
    /// The name is relative, so the file is created in the process's current working directory.
    /// </summary>
    private static string logFile = "app_log.txt";

    public static void Log(string message, LogLevel level = LogLevel.Info)
    {
        string logMessage = $"{DateTime.Now} [{level}] - {message}";
        Console.WriteLine(logMessage);
        File.AppendAllText(logFile, logMessage + Environment.NewLine);
    }

    public static void LogError(Exception ex)
    {
        Log("Error: " + ex.Message + "\nStackTrace: " + ex.StackTrace, LogLevel.Error);
    }
}

public enum LogLevel
{
    Info,
    Warning,
    Error
}
