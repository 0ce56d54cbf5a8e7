/*
 * Base classes for the tests. SceneTest builds each test's objects under a root that its
 * constructor makes inactive, so no behaviour wakes until a test activates the root. It also
 * redirects Console output into a StringWriter that tests can search. Frames drives Player.Step
 * for a fixed count of simulated frames, and Until drives it until a condition holds or 15 real
 * seconds pass. Dispose queues the root for destruction and runs one frame so the destruction
 * takes effect, then puts back the time scale and the console. ServerTest adds a LauncherApi
 * served from a temporary copy of data.json on a free loopback port, and points UNITY_WEB_ORIGIN
 * at it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The engine's state is shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A small scene built inactive under one root, driven by frames and destroyed after the test.
public abstract class SceneTest : IDisposable
{
    protected readonly GameObject root = new GameObject("Scene");
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter output = new StringWriter();

    protected SceneTest()
    {
        root.SetActive(false);
        Console.SetOut(output);
    }

    protected GameObject Add(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent((parent ?? root).transform);
        return go;
    }

    protected TMP_Text Label(string name, GameObject parent = null) => Add(name, parent).AddComponent<TextMeshProUGUI>();

    /// <summary>
    /// The count is rounded to whole frames: 0.1 s at 0.05 gives 2 frames and 0.7 s gives 14, while
    /// a span under half a frame runs none.
    /// </summary>
    protected static void Frames(float seconds, float frame = 0.05f)
    {
        for (int i = (int)Math.Round(seconds / frame); i > 0; i--) Player.Step(frame);
    }

    protected static void Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            // The timeout counts real time. Each pass gives 0.01 s of game time and then sleeps 5
            // ms, which leaves background threads such as the server time to answer.
            Assert.True(clock.Elapsed.TotalSeconds < 15, "timed out");
            Player.Step(0.01f);
            Thread.Sleep(5);
        }
    }

    public virtual void Dispose()
    {
        UnityEngine.Object.Destroy(root);
        Player.Step(0);
        // Time.timeScale is static state shared by later tests, and a test may leave it at 0, as
        // the kill switch test asserts.
        Time.timeScale = 1;
        Console.SetOut(console);
    }
}

// Runs the launcher's server replacement on a free port, with the account below signed in.
public abstract class ServerTest : SceneTest
{
    protected const string SteamId = "76561197960287930";
    LauncherApi api;

    protected ServerTest()
    {
        // The tests expect these values back as the account's id and display name.
        Environment.SetEnvironmentVariable("STEAM_ID", SteamId);
        Environment.SetEnvironmentVariable("STEAM_PERSONA_NAME", "Gabe");
    }

    protected static int FreePort()
    {
        // Port 0 lets the system pick an unused port. The probe is stopped again so that the port
        // can be bound later, or used as an address that nothing serves.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    protected void Serve(Action<JObject> edit = null)
    {
        JObject data = JObject.Parse(File.ReadAllText("data.json"));
        edit?.Invoke(data);
        string file = Path.GetTempFileName();
        File.WriteAllText(file, data.ToString());
        int port = FreePort();
        api = new LauncherApi(file, port);
        new Thread(api.Run) { IsBackground = true }.Start();
        Environment.SetEnvironmentVariable("UNITY_WEB_ORIGIN", "http://127.0.0.1:" + port);
    }

    public override void Dispose()
    {
        base.Dispose();
        api?.Stop();
    }
}
