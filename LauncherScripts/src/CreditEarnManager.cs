/*
 * Builds the list of credit-earning tasks for the current Steam user and lets them claim each one.
 * When enabled, it shows the loading overlay and posts the Steam ID to the tasks endpoint. On a
 * successful response it replaces the children of the content parent with one prefab row per task,
 * filling title, description or progress text, a game header image and a claim button. A claim
 * posts the Steam ID, task ID and app ID; on success the row is removed and the balance is fetched
 * again and pulsed, otherwise the server's message appears in the popup and the button is enabled
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

public class CreditEarnManager : MonoBehaviour
{
    [Header("Dependencies")]
    public SteamManager steamManager;

    [Header("Server URLs")]
    public string getTasksUrl = "https://launcher-api.example/scripts/get_available_tasks.php";
    public string completeTaskUrl = "https://launcher-api.example/scripts/complete_task.php";
    public string getCreditUrl = "https://launcher-api.example/scripts/get_credit.php";

    /// <summary>
    /// Every child of this transform is destroyed on each successful task reload, so it should hold
    /// only task rows.
    /// </summary>
    public Transform tasksContentParent;
    public GameObject taskPrefab;

    [Header("User UI")]
    public TMP_Text txtCredit;

    [Header("Loading UI")]
    public GameObject loadingOverlay; // Assign your rotating circle GameObject

    [Header("Popup UI")]
    public GameObject popupPanel;
    public TMP_Text popupText;
    public Button popupOkButton;

    void Start()
    {
        // Hidden at start so the popup becomes visible only through ShowPopup.
        if (popupPanel != null)
            popupPanel.SetActive(false);

        if (popupOkButton != null)
            popupOkButton.onClick.AddListener(() => popupPanel.SetActive(false));
    }

    private void OnEnable()
    {
        // Every enable reloads the task list from the server.
        StartCoroutine(LoadTasks());
    }

    // ---------------------- LOAD TASKS ----------------------
    IEnumerator LoadTasks()
    {
        // The overlay is shown first, and each early return below, as well as normal completion,
        // turns it off again.
        if (loadingOverlay != null) loadingOverlay.SetActive(true);

        if (steamManager == null)
        {
            Debug.LogError("SteamManager reference missing!");
            if (loadingOverlay != null) loadingOverlay.SetActive(false);
            yield break;
        }

        string steamID = steamManager.CurrentSteamID;
        // A null or empty Steam ID stops the load before any request is sent.
        if (string.IsNullOrEmpty(steamID)) { Debug.LogError("SteamID empty!"); if (loadingOverlay != null) loadingOverlay.SetActive(false); yield break; }

        WWWForm form = new WWWForm();
        form.AddField("steam_id", steamID);

        using (UnityWebRequest www = UnityWebRequest.Post(getTasksUrl, form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Task load failed: " + www.error);
                if (loadingOverlay != null) loadingOverlay.SetActive(false);
                yield break;
            }

            string jsonResponse = www.downloadHandler.text;
            Debug.Log("Tasks response: " + jsonResponse);

            JObject json;
            try { json = JObject.Parse(jsonResponse); }
            catch { Debug.LogError("Failed to parse tasks JSON."); if (loadingOverlay != null) loadingOverlay.SetActive(false); yield break; }

            // A missing success field counts as failure here, and the server's message, if any, is
            // only logged.
            if (json["success"]?.Value<bool>() != true)
            {
                Debug.LogWarning("Server returned error: " + json["message"]?.ToString());
                if (loadingOverlay != null) loadingOverlay.SetActive(false);
                yield break;
            }

            // Clear existing tasks
            foreach (Transform child in tasksContentParent)
                Destroy(child.gameObject);

            // The response must hold an array under tasks, since the value is cast directly to
            // JArray before enumerating.
            foreach (JToken task in (JArray)json["tasks"])
            {
                string title = task["task_name"]?.Value<string>();
                string desc = task["task_description"]?.Value<string>();
                // Missing numeric fields fall back to 0; an appid of 0 means no icon is requested
                // below.
                int taskID = task["id"]?.Value<int>() ?? 0;
                string taskType = task["task_type"]?.Value<string>();
                int userPlaytime = task["user_playtime"]?.Value<int>() ?? 0;
                int appID = task["appid"]?.Value<int>() ?? 0;

                GameObject taskGO = Instantiate(taskPrefab, tasksContentParent);
                // Forces a local scale of 1 on the new row, whatever scale the prefab itself
                // carries.
                taskGO.transform.localScale = Vector3.one;

                // Children are found by these exact path names, with GameIcon nested under
                // MaskImage; a child that isn't there leaves its variable null.
                var titleText = taskGO.transform.Find("Title")?.GetComponent<TMP_Text>();
                var descText = taskGO.transform.Find("Description")?.GetComponent<TMP_Text>();
                var playtimeText = taskGO.transform.Find("PlaytimeText")?.GetComponent<TMP_Text>();
                var claimButton = taskGO.transform.Find("ClaimButton")?.GetComponent<Button>();
                var gameIcon = taskGO.transform.Find("MaskImage/GameIcon")?.GetComponent<Image>();

                // Unity objects convert to bool, so this is false when the image wasn't found;
                // only positive app IDs start an icon download.
                if (gameIcon && appID > 0)
                {
                    gameIcon.preserveAspect = true;
                    StartCoroutine(LoadSteamGameIcon(appID, gameIcon));
                }


                if (titleText) titleText.text = title;
                if (descText) descText.text = desc;

                // PLAYTIME and ACHIEVEMENT_PERCENT tasks replace the description with a progress
                // line, and any other type shows the description instead; both progress branches
                // use descText without checking it.
                if (playtimeText)
                {
                    if (taskType == "PLAYTIME")
                    {
                        playtimeText.gameObject.SetActive(true);
                        descText.gameObject.SetActive(false);
                        // user_playtime is treated as minutes, so 135 becomes 2h 15m.
                        int userHours = userPlaytime / 60;
                        int userMinutes = userPlaytime % 60;
                        playtimeText.text = $"Playtime: {userHours}h {userMinutes}m";
                    }
                    else if (taskType == "ACHIEVEMENT_PERCENT")
                    {
                        playtimeText.gameObject.SetActive(true);
                        descText.gameObject.SetActive(false);
                        // Both percentages default to 0 when absent, so values of 40 and 75 show
                        // as Achievements: 40% / Required: 75%.
                        int userPercent = task["user_achievement_percent"]?.Value<int>() ?? 0;
                        int requiredPercent = task["achievement_required"]?.Value<int>() ?? 0;
                        playtimeText.text = $"Achievements: {userPercent}% / Required: {requiredPercent}%";
                    }
                    else
                    {
                        playtimeText.gameObject.SetActive(false);
                        descText.gameObject.SetActive(true);
                    }
                }

                // Load Steam icon
                if (gameIcon && appID > 0)
                    StartCoroutine(LoadSteamGameIcon(appID, gameIcon));

                if (claimButton)
                {
                    // taskID, appID, claimButton and taskGO are declared inside the loop body, so
                    // each button's lambda captures its own task's values.
                    claimButton.onClick.AddListener(() => StartCoroutine(ClaimTask(taskID, appID, claimButton, taskGO)));
                }
            }

            // Reached only after every row has been built, so the overlay covers the whole
            // rebuild.
            if (loadingOverlay != null) loadingOverlay.SetActive(false);
        }
    }

    // ---------------------- CLAIM TASK ----------------------
    IEnumerator ClaimTask(int taskId, int appId, Button button, GameObject taskGO)
    {
        string steamID = steamManager.CurrentSteamID;
        // Disabled right away so further clicks can't send another claim while this one is
        // pending; each failure path below turns it back on.
        button.interactable = false;

        JObject claimJson;

        WWWForm form = new WWWForm();
        form.AddField("steam_id", steamID);
        form.AddField("task_id", taskId);
        // The server gets the task and its game's app ID along with the Steam ID.
        form.AddField("appid", appId);

        using (UnityWebRequest www = UnityWebRequest.Post(completeTaskUrl, form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Claim task failed: " + www.error);
                button.interactable = true;
                yield break;
            }

            try { claimJson = JObject.Parse(www.downloadHandler.text); }
            catch
            {
                Debug.LogError("Failed to parse claim JSON.");
                button.interactable = true;
                yield break;
            }

            if (claimJson["success"]?.Value<bool>() == true)
            {
                // The row is destroyed before the balance refresh, and the yield waits for
                // FetchAndUpdateCredit to complete before this coroutine ends.
                Destroy(taskGO);
                yield return StartCoroutine(FetchAndUpdateCredit());
            }
            else
            {
                // Uses a fixed text when the server's reply has no message.
                string message = claimJson["message"]?.Value<string>() ?? "You are not eligible for this reward.";
                ShowPopup(message);
                button.interactable = true;
            }
        }
    }

    // ---------------------- CREDIT UPDATE ----------------------
    IEnumerator FetchAndUpdateCredit()
    {
        // Same query-string request as the balance fetch elsewhere, here run after a successful
        // claim.
        string url = getCreditUrl + "?steam_id=" + steamManager.CurrentSteamID;

        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success) yield break;

            JObject json;
            try { json = JObject.Parse(www.downloadHandler.text); }
            catch { yield break; }

            // Only an explicit true success updates the label; a failure leaves the old value
            // without any log.
            if (json["success"]?.Value<bool>() == true)
            {
                float credit = json["credit"]?.Value<float>() ?? 0f;
                // Rounds to a whole number, so 99.5 is displayed as Credit: 100.
                txtCredit.text = "Credit: " + credit.ToString("0");
                StartCoroutine(AnimateCreditUpdate());
            }
        }
    }

    IEnumerator AnimateCreditUpdate()
    {
        Vector3 originalScale = txtCredit.transform.localScale;
        // The pulse grows the label to 115 percent of its current scale and back, each phase
        // taking about 1/8 second at speed 8.
        Vector3 targetScale = originalScale * 1.15f;
        float speed = 8f, t = 0;

        while (t < 1f)
        {
            t += Time.deltaTime * speed;
            // Vector3.Lerp clamps t, so an overshoot past 1 on the final frame still lands exactly
            // on the target scale.
            txtCredit.transform.localScale = Vector3.Lerp(originalScale, targetScale, t);
            yield return null;
        }

        t = 0;
        while (t < 1f)
        {
            t += Time.deltaTime * speed;
            txtCredit.transform.localScale = Vector3.Lerp(targetScale, originalScale, t);
            yield return null;
        }
    }

    // ---------------------- STEAM ICON LOADER ----------------------
    IEnumerator LoadSteamGameIcon(int appID, Image img)
    {
        // The app ID is inserted into Steam's CDN path for that game's header image.
        string steamIconUrl = $"https://cdn.cloudflare.steamstatic.com/steam/apps/{appID}/header.jpg";

        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(steamIconUrl))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Texture2D tex = DownloadHandlerTexture.GetContent(www);
                // The sprite covers the whole downloaded texture with a centred pivot;
                // preserveAspect, set before this coroutine starts, keeps its proportions in the
                // Image.
                Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                img.sprite = sprite;
            }
            else Debug.LogWarning("Failed to load Steam icon for appID " + appID);
        }
    }

    void ShowPopup(string message)
    {
        // Does nothing when either popup reference is unassigned, so the message is not shown
        // anywhere.
        if (popupPanel == null || popupText == null) return;
        popupText.text = message;
        popupPanel.SetActive(true);
    }
}
