/*
 * Stand-in for the Steam client's API (Steamworks): the Steam client can't be had here. Only the
 * members the project calls. The signed-in account comes from the environment: STEAM_ID (the
 * 64-bit Steam ID) and STEAM_PERSONA_NAME; Init fails when either is missing.
 */
using System;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong steamId) { m_SteamID = steamId; }

        public override string ToString() => m_SteamID.ToString();
    }

    public static class SteamAPI
    {
        internal static CSteamID account;
        internal static string personaName;

        public static bool Init()
        {
            personaName = Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME");
            bool signedIn = ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_ID"), out account.m_SteamID);
            return signedIn && !string.IsNullOrEmpty(personaName);
        }

        public static void RunCallbacks() { }

        public static void Shutdown() { }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => SteamAPI.personaName;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => SteamAPI.account;
    }
}
