/*
 * Starts the Steam API on wake, shows the signed-in persona name, passes the Steam ID to the
 * UserManager and fetches the user's credit from a web script. After that it pumps Steam callbacks
 * every frame and shuts the API down on quit. A credit answer with success true rewrites the
 * credit label and plays a brief swell of the label's scale.
 */
using System.Collections;
using Newtonsoft.Json.Linq;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SteamManager : MonoBehaviour
{
    [Header("Dependencies")]
    public UserManager userManager;

    [Header("User UI")]
    public TMP_Text txtUsername;
    public TMP_Text txtCredit;
    public Image imgProfilePicture;
    public GameObject privateProfileNote;

    [Header("Server URLs")]
    public string getCreditUrl = "https://launcher-api.example/scripts/get_credit.php";

    /// <summary>
    /// Set only when Init succeeds. Otherwise Awake stops early and leaves this null, so neither
    /// the credit fetch nor UserManager.Initialize runs.
    /// </summary>
    public string CurrentSteamID;
    public string userToken;

    private bool initialized;

    private void Awake()
    {
        initialized = SteamAPI.Init();
        if (!initialized)
        {
            Debug.LogError("SteamAPI initialization failed! Is Steam running and signed in?");
            return;
        }

        CurrentSteamID = SteamUser.GetSteamID().ToString();
        if (txtUsername != null)
            txtUsername.text = SteamFriends.GetPersonaName();

        StartCoroutine(FetchAndUpdateCredit());

        if (userManager != null)
            userManager.Initialize(CurrentSteamID);
    }

    private void Update()
    {
        if (initialized)
            SteamAPI.RunCallbacks();
    }

    private void OnApplicationQuit()
    {
        if (initialized)
            SteamAPI.Shutdown();
    }

    // ----------------- Fetch Credit -----------------
    IEnumerator FetchAndUpdateCredit()
    {
        // The ID is a decimal number, so it needs no escaping in the query.
        string url = getCreditUrl + "?steam_id=" + CurrentSteamID;
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("FetchAndUpdateCredit error: " + www.error);
                yield break;
            }

            JObject json;
            try { json = JObject.Parse(www.downloadHandler.text); }
            catch { yield break; }

            // A missing or false success leaves the label as it was and logs nothing. A missing
            // credit shows as 0, and the "0" format rounds, so 12.6 shows as 13.
            if (json["success"]?.Value<bool>() == true)
            {
                float credit = json["credit"]?.Value<float>() ?? 0f;
                txtCredit.text = "Credit: " + credit.ToString("0");
                StartCoroutine(AnimateCreditUpdate());
            }
        }
    }

    public IEnumerator AnimateCreditUpdate()
    {
        Vector3 originalScale = txtCredit.transform.localScale;
        Vector3 targetScale = originalScale * 1.15f;
        // At speed 8, each half takes about 0.125 s of game time. Lerp clamps t, so the last frame
        // of each loop lands exactly on that loop's end scale.
        float speed = 8f, t = 0;

        while (t < 1f)
        {
            t += Time.deltaTime * speed;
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
}
