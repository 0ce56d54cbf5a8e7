/*
 * Stand-in for the launcher's web server, which can't be had here: a small working server on
 * 127.0.0.1 that keeps users, credits, tasks, daily claims, terms and transactions in memory for
 * the run, starting from a data file (data.json beside it), and serves the app state, the version
 * file and one blank placeholder picture for every game icon.
 *   LauncherApi <port> [data.json]
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

public class LauncherApi
{
    readonly JObject data;
    readonly byte[] icon = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "header.png"));
    readonly HttpListener listener = new HttpListener();

    public LauncherApi(string dataFile, int port)
    {
        data = JObject.Parse(File.ReadAllText(dataFile));
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
    }

    static void Main(string[] args)
    {
        var api = new LauncherApi(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), int.Parse(args[0]));
        Console.WriteLine($"Launcher API listening on http://127.0.0.1:{args[0]}/");
        api.Run();
    }

    // Answers one request at a time until Stop.
    public void Run()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (HttpListenerException) { return; }
            catch (ObjectDisposedException) { return; }

            var fields = new NameValueCollection(context.Request.QueryString);
            using (var reader = new StreamReader(context.Request.InputStream))
                foreach (string pair in reader.ReadToEnd().Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = pair.Split('=');
                    fields[Unescape(parts[0])] = parts.Length > 1 ? Unescape(parts[1]) : "";
                }

            string path = context.Request.Url.AbsolutePath;
            // Every path of this form gets the same header.png bytes, sent as image/png even
            // though the path ends in .jpg, whereas the Steam store serves a separate JPEG header
            // image for each game.
            byte[] body = Regex.IsMatch(path, @"^/steam/apps/\d+/header\.jpg$") ? icon
                : Handle(path, fields) is JToken answer ? Encoding.UTF8.GetBytes(answer.ToString()) : null;
            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.ContentType = body == icon ? "image/png" : "application/json";
            if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    public void Stop() => listener.Close();

    static string Unescape(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));

    static JObject Ok(JObject fields)
    {
        fields.AddFirst(new JProperty("success", true));
        return fields;
    }

    static JObject Fail(string message) => new JObject { ["success"] = false, ["message"] = message };

    JToken Handle(string path, NameValueCollection fields)
    {
        if (path == "/version/appstate.json") return data["appstate"];
        if (path == "/version/version.json") return data["version"];
        if (!path.StartsWith("/scripts/")) return null;

        string steamId = fields["steam_id"];
        if (string.IsNullOrEmpty(steamId)) return Fail("steam_id is missing.");
        var users = (JObject)data["users"];
        var user = (JObject)users[steamId];

        if (path == "/scripts/first_check.php")
        {
            if (user != null) return Ok(new JObject { ["first_time_login"] = false });
            users[steamId] = new JObject
            {
                ["credit"] = data["welcome_gift"], ["terms_accepted"] = false, ["last_daily_claim"] = null, ["tasks_done"] = new JArray(),
                ["playtime"] = new JObject(), ["achievement_percent"] = new JObject(), ["transactions"] = new JArray()
            };
            return Ok(new JObject { ["first_time_login"] = true, ["gift"] = data["welcome_gift"] });
        }
        // The launcher asks for the terms alongside the first check, so a user not registered yet
        // has simply not accepted them.
        if (path == "/scripts/check_terms.php")
            return Ok(new JObject { ["accepted"] = user?["terms_accepted"] ?? false });
        if (user == null) return Fail("Unknown user.");

        var done = (JArray)user["tasks_done"];
        int reward = (int)data["daily_reward"];
        var lastClaim = (DateTime?)user["last_daily_claim"];
        int secondsLeft = lastClaim == null ? 0 : Math.Max(0, (int)(86400 - (DateTime.UtcNow - lastClaim.Value).TotalSeconds));

        switch (path)
        {
            case "/scripts/get_credit.php":
                return Ok(new JObject { ["credit"] = user["credit"] });
            case "/scripts/get_transactions.php":
                return Ok(new JObject { ["transactions"] = user["transactions"] });
            case "/scripts/accept_terms.php":
                user["terms_accepted"] = true;
                return Ok(new JObject());
            case "/scripts/get_available_tasks.php":
                return Ok(new JObject
                {
                    ["tasks"] = new JArray(data["tasks"].Where(task => !done.Any(id => (int)id == (int)task["id"])).Select(task => new JObject
                    {
                        ["id"] = task["id"], ["task_name"] = task["task_name"], ["task_description"] = task["task_description"],
                        ["task_type"] = task["task_type"], ["appid"] = task["appid"], ["reward"] = task["reward"],
                        ["user_playtime"] = Progress(user, "playtime", task), ["user_achievement_percent"] = Progress(user, "achievement_percent", task),
                        ["achievement_required"] = task["task_type"].ToString() == "ACHIEVEMENT_PERCENT" ? task["required"] : 0
                    }))
                });
            case "/scripts/complete_task.php":
                JToken claimed = data["tasks"].FirstOrDefault(task => task["id"].ToString() == fields["task_id"]);
                if (claimed == null) return Fail("Unknown task.");
                if (done.Any(id => (int)id == (int)claimed["id"])) return Fail("This reward has already been claimed.");
                string type = claimed["task_type"].ToString();
                int reached = type == "PLAYTIME" ? Progress(user, "playtime", claimed)
                    : type == "ACHIEVEMENT_PERCENT" ? Progress(user, "achievement_percent", claimed) : (int)claimed["required"];
                if (reached < (int)claimed["required"])
                    return Fail(type == "PLAYTIME" ? $"Not yet: you have played {reached} of {claimed["required"]} minutes."
                        : $"Not yet: you have {reached}% of the {claimed["required"]}% achievements required.");
                done.Add(claimed["id"]);
                user["credit"] = (int)user["credit"] + (int)claimed["reward"];
                return Ok(new JObject { ["reward"] = claimed["reward"], ["credit"] = user["credit"] });
            case "/scripts/get_daily_reward.php":
                return Ok(new JObject { ["can_claim"] = secondsLeft == 0, ["seconds_left"] = secondsLeft, ["reward_amount"] = reward });
            case "/scripts/claim_daily_reward.php":
                if (secondsLeft > 0)
                    return new JObject { ["success"] = false, ["can_claim"] = false, ["seconds_left"] = secondsLeft, ["message"] = "You have already claimed today's reward." };
                user["last_daily_claim"] = DateTime.UtcNow;
                user["credit"] = (int)user["credit"] + reward;
                return Ok(new JObject { ["can_claim"] = false, ["seconds_left"] = 86400, ["reward_amount"] = reward, ["message"] = $"You received {reward} credits!" });
        }
        return null;
    }

    static int Progress(JObject user, string kind, JToken task) => (int?)user[kind][task["appid"].ToString()] ?? 0;
}
