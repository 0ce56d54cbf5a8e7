/*
 * Builds a snapshot of the local Steam client: whether a Steam process is running and which
 * account loginusers.vdf marks as most recent. GetSteamStatus takes the first existing file from
 * TryGetLoginFilePath and flattens it with ParseVDF into a JObject mapping user IDs to string
 * key/value pairs. It then reports the first entry whose MostRecent is "1". A file that is missing
 * or fails to read is only logged, leaving HasRecentLogin false and LastUser null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.IO;
using UnityEngine;

public static class SteamClientStatus
{
    public class SteamStatus
    {
        public bool IsClientRunning;
        public bool HasRecentLogin;
        public string LastUser;
    }

    // Get full Steam login status
    public static SteamStatus GetSteamStatus()
    {
        SteamStatus status = new SteamStatus();
        // This process check sits outside the try below, so an exception from it reaches the
        // caller instead of being logged.
        status.IsClientRunning = Process.GetProcessesByName("Steam").Length > 0;

        try
        {
            string vdfPath = TryGetLoginFilePath();
            if (!string.IsNullOrEmpty(vdfPath) && File.Exists(vdfPath))
            {
                JObject users = ParseVDF(File.ReadAllText(vdfPath));

                foreach (var kvp in users.Properties())
                {
                    JObject userData = kvp.Value as JObject;
                    bool mostRecent = userData?["MostRecent"]?.ToString() == "1";
                    // A most-recent entry with no PersonaName is still reported as a login, with
                    // the name "Unknown".
                    string username = userData?["PersonaName"]?.ToString() ?? "Unknown";

                    if (mostRecent)
                    {
                        status.LastUser = username;
                        status.HasRecentLogin = true;
                        break;
                    }
                }
            }
            else
            {
                Debug.LogWarning("Could not locate loginusers.vdf file.");
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Steam status check failed: " + ex.Message);
        }

        return status;
    }

    // Attempt to find login file from known Steam paths
    private static string TryGetLoginFilePath()
    {
        // Candidates are tried in this order and the first existing file wins. The first entry
        // derives the Local folder by replacing Roaming in the roaming AppData path.
        string[] possibleSteamPaths =
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).Replace("Roaming", "Local"), "Steam", "config", "loginusers.vdf"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Steam", "config", "loginusers.vdf"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Steam", "config", "loginusers.vdf"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Steam", "config", "loginusers.vdf"),
            @"C:\Program Files\Steam\config\loginusers.vdf",
            @"C:\Program Files (x86)\Steam\config\loginusers.vdf",
            @"D:\Steam\config\loginusers.vdf",
            @"E:\Steam\config\loginusers.vdf"
        };

        foreach (var path in possibleSteamPaths)
        {
            if (File.Exists(path))
                return path;
        }

        return null;
    }

    // Parse Valve KeyValue format into a JObject keyed by user ID
    private static JObject ParseVDF(string text)
    {
        JObject result = new JObject();
        StringReader reader = new StringReader(text);
        string line;
        JObject currentUser = null;
        string userID = null;

        while ((line = reader.ReadLine()) != null)
        {
            line = line.Trim();

            if (string.IsNullOrEmpty(line) || line.StartsWith("//"))
                continue;

            // Splitting on quotes turns `"PersonaName"  "Player"` into empty, PersonaName,
            // whitespace, Player, empty, so tokens[1] is the key and tokens[3] the value. A line
            // holding only `"12345"` yields three tokens and no value.
            if (line.StartsWith("\""))
            {
                string[] tokens = line.Split('"');
                if (tokens.Length >= 3)
                {
                    string key = tokens[1];
                    string value = tokens.Length > 3 ? tokens[3] : null;

                    // Brace lines don't start with a quote and are skipped, so nesting is never
                    // tracked. The top-level "users" header also becomes an entry with an empty
                    // object, which GetSteamStatus passes over because it has no MostRecent.
                    if (value == null && !line.Contains("{"))
                    {
                        userID = key;
                        currentUser = new JObject();
                        result[userID] = currentUser;
                    }
                    else if (currentUser != null && value != null)
                    {
                        // A repeated key under one user overwrites the earlier value, and
                        // key/value lines seen before any ID line are dropped.
                        currentUser[key] = value;
                    }
                }
            }
        }

        return result;
    }
}
