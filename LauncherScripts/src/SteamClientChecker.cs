/*
 * Reports whether any process named Steam is running, and returns false with a warning if the
 * process list cannot be read.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class SteamClientChecker : MonoBehaviour
{
    public bool IsSteamClientRunning()
    {
        try
        {
            return Process.GetProcessesByName("Steam").Length > 0;
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Failed to check Steam client: " + e.Message);
            return false;
        }
    }
}
