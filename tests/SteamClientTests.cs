/*
 * Tests the Steam session controller, the running-client check, the login status read from the
 * per-user Steam config, and the installed-game lookup. Each test works against processes, folders
 * and settings that it builds itself. Tests that need files get their own random temp folder.
 * Environment variables and the registry key are set before the code under test reads them. The
 * session test counts processes by name, so it expects exactly one worker named SteamInternal
 * while a session runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The Steam session and the checks of the local Steam client.
public class SteamClientTests : SceneTest
{
    /// <summary>
    /// Returns a new, empty folder under the system temp path. The GUID's N format gives 32 hex
    /// digits without hyphens, so each call gets a distinct folder. The folders are not deleted
    /// afterwards.
    /// </summary>
    static string TempFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void SessionControllerStartsOneWorkerAndStopsIt()
    {
        // A worker started from this process inherits these variables, and WorkerTests shows that
        // the worker fails to initialize without them.
        Environment.SetEnvironmentVariable("STEAM_ID", "76561197960287930");
        Environment.SetEnvironmentVariable("STEAM_PERSONA_NAME", "Gabe");
        var session = Add("Session").AddComponent<SteamSessionController>();
        root.SetActive(true);

        session.StartSteamSession();
        // Gives the worker time to launch before its process is counted by name.
        Thread.Sleep(500);
        Assert.Single(Process.GetProcessesByName("SteamInternal"));
        // A second start while the worker runs must only log a message, so the count of
        // SteamInternal processes stays at one.
        session.StartSteamSession();
        Assert.Contains("Steam session already running!", output.ToString());
        Assert.Single(Process.GetProcessesByName("SteamInternal"));

        // The count is checked right after the call with no wait, so stopping must end the worker
        // before returning.
        session.StopSteamSession();
        Assert.Empty(Process.GetProcessesByName("SteamInternal"));
    }

    [Fact]
    public void ClientCheckerSeesAProcessNamedSteam()
    {
        var checker = new UnityEngine.GameObject("Checker").AddComponent<SteamClientChecker>();
        // Before any process named Steam exists, the check must be false; this assumes no real
        // client runs on the test machine.
        Assert.False(checker.IsSteamClientRunning());
        string steam = Path.Combine(TempFolder(), "Steam");
        // A copy of the sleep binary named Steam gives a process with that name, and the argument
        // 30 keeps it alive long enough for both checks.
        File.Copy("/bin/sleep", steam);
        using (Process client = Process.Start(steam, "30"))
        {
            Assert.True(checker.IsSteamClientRunning());
            // The static status must report the same running flag as the component.
            Assert.True(SteamClientStatus.GetSteamStatus().IsClientRunning);
            client.Kill();
        }
        UnityEngine.Object.Destroy(checker.gameObject);
    }

    [Fact]
    public void StatusReportsTheMostRecentLogin()
    {
        string appData = TempFolder();
        // Points the config lookup at an empty folder, so with no loginusers.vdf there is no
        // recent login and LastUser is null.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        SteamClientStatus.SteamStatus status = SteamClientStatus.GetSteamStatus();
        Assert.False(status.HasRecentLogin || status.IsClientRunning);
        Assert.Null(status.LastUser);

        string config = Path.Combine(appData, "Steam", "config");
        Directory.CreateDirectory(config);
        // Two users are listed, and only the second has MostRecent set to 1, so LastUser must come
        // from that entry's PersonaName and not from the first entry.
        File.WriteAllText(Path.Combine(config, "loginusers.vdf"),
            "\"users\"\n{\n\t\"76561197960287930\"\n\t{\n\t\t\"AccountName\"\t\t\"gabe\"\n\t\t\"PersonaName\"\t\t\"Gabe\"\n\t\t\"MostRecent\"\t\t\"0\"\n\t}\n" +
            "\t\"76561197960287931\"\n\t{\n\t\t\"PersonaName\"\t\t\"Robin\"\n\t\t\"MostRecent\"\t\t\"1\"\n\t}\n}\n");
        status = SteamClientStatus.GetSteamStatus();
        Assert.True(status.HasRecentLogin);
        Assert.Equal("Robin", status.LastUser);

        // An entry marked MostRecent that has no PersonaName must yield the literal Unknown rather
        // than null.
        File.WriteAllText(Path.Combine(config, "loginusers.vdf"), "\"users\"\n{\n\t\"1\"\n\t{\n\t\t\"MostRecent\"\t\t\"1\"\n\t}\n}\n");
        Assert.Equal("Unknown", SteamClientStatus.GetSteamStatus().LastUser);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
    }

    [Fact]
    public void GameCheckerFindsManifestsInEveryLibrary()
    {
        // One folder acts as the Steam install, and the other as a second library listed in its
        // libraryfolders.vdf. Only the manifest file names matter, so the manifests are empty.
        string steam = TempFolder(), library = TempFolder();
        Directory.CreateDirectory(Path.Combine(steam, "steamapps"));
        Directory.CreateDirectory(Path.Combine(library, "steamapps"));
        File.WriteAllText(Path.Combine(steam, "steamapps", "appmanifest_480.acf"), "");
        File.WriteAllText(Path.Combine(library, "steamapps", "appmanifest_730.acf"), "");
        File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"),
            $"\"libraryfolders\"\n{{\n\t\"1\"\n\t{{\n\t\t\"path\"\t\t\"{library}\"\n\t}}\n}}\n");
        // Without the registry SteamPath value the install cannot be located, so even AppID 480 is
        // reported as missing.
        Assert.False(SteamGameChecker.IsGameInstalled(480));

        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Valve\Steam"))
            key.SetValue("SteamPath", steam);
        try
        {
            Assert.True(SteamGameChecker.IsGameInstalled(480));
            // AppID 730 exists only in the second library, so this passes only if the path from
            // libraryfolders.vdf is followed.
            Assert.True(SteamGameChecker.IsGameInstalled(730));
            Assert.False(SteamGameChecker.IsGameInstalled(440));
        }
        finally
        {
            // Runs in finally so the key is removed even when an assertion fails.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Valve\Steam");
        }
    }
}
