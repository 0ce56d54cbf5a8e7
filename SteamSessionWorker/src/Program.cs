/*
 * Writes the given application number to steam_appid.txt beside the executable, initializes
 * Steamworks, prints the persona name, then pumps callbacks once a second; Shutdown runs whenever
 * the try block is left.
 */
using System;
using System.IO;
using System.Threading;
using Steamworks;

class Program
{
    static void Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("Usage: SteamSessionWorker <AppID>");
            return;
        }

        // A non-numeric argument throws here, before the file is written or the try block is
        // entered.
        int appId = int.Parse(args[0]);

        // Write steam_appid.txt in app's base directory
        string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        string steamAppIdPath = Path.Combine(baseDir, "steam_appid.txt");
        // The file must exist before SteamAPI.Init, which reads it to pick the application.
        File.WriteAllText(steamAppIdPath, appId.ToString());

        Console.WriteLine($"SteamSessionWorker: Started with AppID {appId}");

        try
        {
            if (!SteamAPI.Init())
            {
                Console.WriteLine("SteamAPI initialization failed!");
                return;
            }

            Console.WriteLine($"Initialized Steam for AppID {appId} as {SteamFriends.GetPersonaName()}");

            // There is no exit condition; only an exception leaves this loop.
            while (true)
            {
                SteamAPI.RunCallbacks();
                Thread.Sleep(1000);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception: " + ex);
        }
        finally
        {
            SteamAPI.Shutdown();
            Console.WriteLine("SteamAPI shut down.");
        }
    }
}
