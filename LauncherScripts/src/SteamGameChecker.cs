/*
 * Answers whether a Steam game is installed by looking for its appmanifest_<appId>.acf file in
 * every library folder on the machine. The Steam folder comes from the current user's registry
 * entry. Its steamapps folder is listed first, then every folder named in libraryfolders.vdf. A
 * missing registry entry, folder or file only shortens the list, so a machine without Steam gets
 * false.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public static class SteamGameChecker
{
    /// <summary>
    /// Checks whether the game with the given AppID is installed in any Steam library folder.
    /// </summary>
    /// <param name="appId">The Steam AppID of the game.</param>
    /// <returns>True if the game is installed; false otherwise.</returns>
    public static bool IsGameInstalled(int appId)
    {
        // Gets all steam library paths oon users PC
        List<string> libraries = GetAllSteamLibraryPaths();

        foreach (string library in libraries)
        {
            // For example, appId 1234 in D:\SteamLibrary\steamapps checks
            // D:\SteamLibrary\steamapps\appmanifest_1234.acf.
            string appManifestPath = Path.Combine(library, $"appmanifest_{appId}.acf");
            if (File.Exists(appManifestPath))
            {
                Debug.Log($"Installed game found: AppID {appId} at {appManifestPath}");
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns a list of all known Steam library paths from libraryfolders.vdf and the default path.
    /// </summary>
    private static List<string> GetAllSteamLibraryPaths()
    {
        List<string> libraryPaths = new List<string>();

        // Gets steam path from the windows registry
        string steamPath = GetSteamPath();
        if (string.IsNullOrEmpty(steamPath))
        {
            Debug.LogWarning("Steam installation path not found.");
            return libraryPaths;
        }

        // Includes the default steamapps folder
        string defaultSteamapps = Path.Combine(steamPath, "steamapps");
        if (Directory.Exists(defaultSteamapps))
            libraryPaths.Add(defaultSteamapps);

        // Parse libraryfolders.vdf for additional install folders
        string vdfPath = Path.Combine(defaultSteamapps, "libraryfolders.vdf");
        if (File.Exists(vdfPath))
        {
            string vdfText = File.ReadAllText(vdfPath);

            // Steam recently changed its vdf format. This handles both new and old.
            MatchCollection matches = Regex.Matches(vdfText, @"""(?:\d+|path)""\s+""([^""]+)""");

            foreach (Match match in matches)
            {
                // The file escapes backslashes, so C:\\Games becomes C:\Games before steamapps is
                // appended. The Contains check keeps the default library from being added twice
                // when the file lists it too.
                string path = Path.Combine(match.Groups[1].Value.Replace(@"\\", @"\"), "steamapps");
                if (Directory.Exists(path) && !libraryPaths.Contains(path))
                    libraryPaths.Add(path);
            }
        }

        return libraryPaths;
    }

    /// <summary>
    /// Gets the Steam installation folder from the Windows registry.
    /// </summary>
    private static string GetSteamPath()
    {
        try
        {
            // A missing key leaves key null, and the null-conditional calls turn that into a null
            // path, which falls through to the warning.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam"))
            {
                string path = key?.GetValue("SteamPath")?.ToString();
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    return path;
            }
        }
        catch { }

        Debug.LogWarning("Steam path not found in registry.");
        return null;
    }
}
