/*
 * Starts a companion executable as a hidden child process with the AppID as its sole argument, and
 * kills it on request or when the application quits. The stored Process handle blocks a second
 * start while the first one still runs.
 */
using System;
using System.IO;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine;

public class SteamSessionController : MonoBehaviour
{
    [Header("Path to SteamInternal.exe (relative to Assets)")]
    public string steamInternalRelativePath = "SteamInternal/SteamInternal.exe";

    [Header("AppID to show as in-game")]
    public int appId = 480;

    private Process steamProcess;

    public void StartSteamSession()
    {
        if (steamProcess != null && !steamProcess.HasExited)
        {
            Debug.Log("Steam session already running!");
            return;
        }

        string exePath = GetExePath();
        if (!File.Exists(exePath))
        {
            Debug.LogError("SteamInternal.exe not found at: " + exePath);
            return;
        }

        ProcessStartInfo start = new ProcessStartInfo
        {
            FileName = exePath,
            Arguments = appId.ToString(),
            UseShellExecute = false,
            CreateNoWindow = true
        };

        // Any earlier handle belongs to an exited process by this point, so it is released before
        // being replaced.
        steamProcess?.Dispose();
        steamProcess = Process.Start(start);
        Debug.Log($"Started Steam session for AppID {appId}");
    }

    public void StopSteamSession()
    {
        // Processes are matched by name, so instances not launched by this component are killed
        // too.
        foreach (var process in Process.GetProcessesByName("SteamInternal"))
        {
            try
            {
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to kill SteamInternal: " + e.Message);
            }
        }

        steamProcess?.Dispose();
        steamProcess = null;
        Debug.Log("Steam session stopped.");
    }

    private void OnApplicationQuit()
    {
        StopSteamSession();
    }

    private string GetExePath()
    {
        // The path resolves one level above Application.dataPath: the project folder in the
        // editor, or the folder holding the data folder in a player build.
        return Path.Combine(Application.dataPath, "../" + steamInternalRelativePath);
    }
}
