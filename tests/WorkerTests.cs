/*
 * Runs the session worker executable under mono as a child process and checks its standard output
 * and exit behaviour. Worker removes the two account variables inherited from the test process and
 * sets them again only for a signed-in run, so each test controls whether the worker sees an
 * account.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

public class WorkerTests
{
    static Process Worker(string arguments, bool signedIn)
    {
        // UseShellExecute must be false to redirect output and to edit EnvironmentVariables.
        var start = new ProcessStartInfo("mono", "SteamSessionWorker.exe " + arguments) { UseShellExecute = false, RedirectStandardOutput = true };
        start.EnvironmentVariables.Remove("STEAM_ID");
        start.EnvironmentVariables.Remove("STEAM_PERSONA_NAME");
        if (signedIn)
        {
            start.EnvironmentVariables["STEAM_ID"] = "76561197960287930";
            start.EnvironmentVariables["STEAM_PERSONA_NAME"] = "Gabe";
        }
        return Process.Start(start);
    }

    [Fact]
    public void SignedInWorkerKeepsTheSessionOpen()
    {
        // Deleted first, so the final check proves that the worker writes the AppID file itself.
        File.Delete("steam_appid.txt");
        using (Process worker = Worker("480", true))
        {
            Assert.Equal("SteamSessionWorker: Started with AppID 480", worker.StandardOutput.ReadLine());
            Assert.Equal("Initialized Steam for AppID 480 as Gabe", worker.StandardOutput.ReadLine());
            // A signed-in worker must still be running 1.5 seconds later, so the test kills it
            // explicitly.
            Assert.False(worker.WaitForExit(1500));
            worker.Kill();
        }
        Assert.Equal("480", File.ReadAllText("steam_appid.txt"));
    }

    [Fact]
    public void WorkerWithoutAccountOrArgumentSaysWhy()
    {
        // ReadToEnd returns only once the worker closes its output, so without an account the
        // worker must exit on its own.
        using (Process worker = Worker("480", false))
            Assert.Contains("SteamAPI initialization failed!", worker.StandardOutput.ReadToEnd());
        // An empty argument string gives no AppID, so the worker prints only the usage line.
        using (Process worker = Worker("", true))
            Assert.Equal("Usage: SteamSessionWorker <AppID>\n", worker.StandardOutput.ReadToEnd());
    }
}
