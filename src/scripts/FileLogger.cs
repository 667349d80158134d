using UnityEngine;
using System.IO;
using System;
using System.Linq;
using System.Collections.Generic;


/// <summary>
/// Single logger that survives scene loads and copies every Unity log message into a timestamped
/// text file in a GameLogs folder beside the data folder.
/// </summary>
public class FileLogger : MonoBehaviour
{
    private string logFilePath;
    private StreamWriter logWriter;
    private static FileLogger instance; 
    private bool eventSubscribed = false; // Flag to manage subscription

    void Awake()
    {
        // The first instance owns the writer and the log subscription; any later copy, such as one
        // in a reloaded scene, destroys its whole GameObject.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            InitializeLogger();
        }
        else if (instance != this)
        {
            Debug.LogWarning("Duplicate FileLogger instance found. Destroying new one.");
            Destroy(gameObject);
        }
    }

    private void InitializeLogger()
    {
        // If logWriter already exists and is valid, don't re-initialize
        if (logWriter != null && logWriter.BaseStream != null && logWriter.BaseStream.CanWrite)
        {
            Debug.Log("FileLogger: Writer already active.");
            return;
        }

        try
        {
            // Get the PARENT directory of where Unity's 'data' folder is located.
            // Application.dataPath in a build is like '.../MacbethExperience_Data'
            // Path.GetDirectoryName gives the folder that contains it.
            string parentOfDataFolder = Path.GetDirectoryName(Application.dataPath);
            if (string.IsNullOrEmpty(parentOfDataFolder))
            {
                // Fallback if something is very wrong
                parentOfDataFolder = Application.persistentDataPath;
            }

            string logDirectory = Path.Combine(parentOfDataFolder, "GameLogs");
            Directory.CreateDirectory(logDirectory); // Ensures it exists
            
            // Dashes and underscores only, because colons are not allowed in Windows file names.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            if (string.IsNullOrEmpty(logFilePath)) // A writer reopened after an attachment goes on with the session's file
                logFilePath = Path.Combine(logDirectory, $"MacbethExperienceLog_{timestamp}.txt");
            
            // Append mode, so reopening after an attachment adds to the same file instead of
            // truncating it.
            logWriter = new StreamWriter(logFilePath, true);
            logWriter.AutoFlush = true; // Good for ensuring logs are written
            
            // Without this flag a reopen would add HandleLog a second time and every message would
            // be written twice.
            if (!eventSubscribed)
            {
                Application.logMessageReceived += HandleLog;
                eventSubscribed = true;
            }

            // This message already passes through HandleLog, so it lands in the file above the
            // session header.
            Debug.Log($"FileLogger Initialized. Logging to: {logFilePath}");
            logWriter.WriteLine($"--- Log Session Started: {DateTime.Now} ---");
            logWriter.WriteLine($"Unity Version: {Application.unityVersion}, Platform: {Application.platform}");
            logWriter.WriteLine($"Build Path (Application.dataPath): {Application.dataPath}");
            logWriter.WriteLine($"Persistent Path: {Application.persistentDataPath}");
            logWriter.WriteLine($"Calculated Log Path: {logFilePath}");
            logWriter.WriteLine("---");
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to initialize FileLogger: {e.Message}");
            enabled = false; 
        }
    }
    
    public string GetCurrentLogFilePath()
    {
        return logFilePath; // The path to the .txt log file
    }

    /// <summary>
    /// Releases the file handle. Until ReopenLogWriterAfterAttachment runs, HandleLog sends
    /// messages to the console with a "(FileLogger not ready)" prefix instead of the file.
    /// </summary>
    public void CloseLogWriterForAttachment()
    {
        if (logWriter != null)
        {
            Debug.Log("FileLogger: Closing log writer temporarily for attachment.");
            logWriter.Flush();
            logWriter.Close();
            logWriter = null; 
        }
    }

    /// <summary>
    /// logFilePath is kept, so the whole session stays in one file.
    /// </summary>
    public void ReopenLogWriterAfterAttachment()
    {
        Debug.Log("FileLogger: Attempting to re-open log writer after attachment.");
        InitializeLogger();
        if (logWriter != null && logWriter.BaseStream.CanWrite)
        {
            logWriter.WriteLine($"--- Log Writer Reopened after attachment: {DateTime.Now} ---");
        }
        else
        {
            Debug.LogError("FileLogger: Failed to properly re-open log writer after attachment!");
        }
    }

    /// <summary>
    /// Returns the last numberOfLines lines joined with "\n", or a bracketed placeholder text when
    /// the file cannot be read; it never throws. Zero or a negative count gives an empty string.
    /// </summary>
    public string GetLastNLogLines(int numberOfLines)
    {
        // IMPORTANT: We need to ensure the current log content is flushed to the file
        // before we try to read it.
        if (logWriter != null && logWriter.BaseStream != null && logWriter.BaseStream.CanWrite)
        {
            logWriter.Flush(); // Force write buffer to disk
        }
        else if (logWriter != null || string.IsNullOrEmpty(logFilePath) || !File.Exists(logFilePath))
        {
            Debug.LogWarning("FileLogger: Log writer not available or no log file path. Cannot get last lines.");
            return "[Log writer not available]";
        }


        if (string.IsNullOrEmpty(logFilePath) || !File.Exists(logFilePath))
        {
            Debug.LogWarning("FileLogger: Log file does not exist or path is invalid. Cannot get last lines.");
            return "[Log file not available or not yet created]";
        }

        try
        {
            // This can be slow for very large log files.
            // A more optimized approach for huge files would seek from the end.
            // For moderate files, this is okay.
            string[] allLines = File.ReadAllLines(logFilePath);
            if (allLines.Length == 0)
            {
                return "[Log file is empty]";
            }

            IEnumerable<string> lastLines = allLines.Reverse().Take(numberOfLines).Reverse();
            return string.Join("\n", lastLines);
        }
        catch (Exception e)
        {
            Debug.LogError($"FileLogger: Error reading log file to get last lines: {e.Message}");
            return $"[Error reading log: {e.Message}]";
        }
    }


    /// <summary>
    /// Stack traces are written only for errors, exceptions and asserts, and only when they are not
    /// empty.
    /// </summary>
    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (logWriter == null || logWriter.BaseStream == null || !logWriter.BaseStream.CanWrite)
        {
            Debug.unityLogger.Log(type, "(FileLogger not ready) " + logString);
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            {
                 Debug.unityLogger.Log(type, stackTrace);
            }
            return;
        }

        // Each entry is a local timestamp to the millisecond, then the LogType in brackets, then
        // the message.
        string formattedMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {logString}";
        logWriter.WriteLine(formattedMessage);

        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
        {
            if (!string.IsNullOrEmpty(stackTrace))
            {
                logWriter.WriteLine("  Stack Trace:");
                // Every trace line is indented two spaces; TrimEnd drops the indent left after the
                // final newline.
                logWriter.WriteLine("  " + stackTrace.Replace("\n", "\n  ").TrimEnd());
                logWriter.WriteLine("  ---"); 
            }
        }
    }

    void OnDestroy()
    {
        // If 'instance' is this component, it's the one that owns logWriter and subscribed.
        if (instance == this)
        {
            if (logWriter != null)
            {
                Debug.Log("FileLogger instance being destroyed. Finalizing log.");
                logWriter.WriteLine($"--- Log Session Ended (OnDestroy): {DateTime.Now} ---");
                logWriter.Close();
                logWriter = null;
            }
            if (eventSubscribed)
            {
                Application.logMessageReceived -= HandleLog;
                eventSubscribed = false; // Good practice, though object is destroyed
            }
        }
    }
    
    void OnApplicationQuit()
    {
        // This logic is important if OnDestroy might not run in time or if app quits abruptly.
        // Ensure it only runs on the instance that did the DontDestroyOnLoad and init.
        if (instance == this && logWriter != null && logWriter.BaseStream != null && logWriter.BaseStream.CanWrite)
        {
            logWriter.WriteLine($"--- Log Session Ended (OnApplicationQuit): {DateTime.Now} ---");
            // Whichever of this and OnDestroy runs first closes the writer; the other then finds
            // logWriter null and writes no second end marker.
            logWriter.Close();
            logWriter = null;
        }
    }
}
