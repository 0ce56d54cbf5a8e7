/*
 * Checks at startup whether the app may run by fetching a JSON state file. If the request fails,
 * or the file's active flag is false, it shows the kill popup over the main page with the other
 * pages and messages hidden. It then sets the message text and freezes scaled game time by setting
 * Time.timeScale to 0. manualyCheck runs the same check again on request.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;

public class KillSwitchChecker : MonoBehaviour
{
    public string killSwitchURL = "https://launcher-api.example/version/appstate.json";

    // 🔴 THIS IS THE OFFLINE MESSAGE
    private string offlineLockMessage =
        "The application cannot reach the server. Online verification is required.\n\nPlease check your connection and try again.";

    public GameObject killPopup;
    public GameObject backMessage;
    public GameObject updateMessage;
    public GameObject otherPage;
    public GameObject otherPage2;
    public GameObject otherPage3;
    public GameObject MainPage;
    public TMP_Text killMessage;

    void Start()
    {
        StartCoroutine(CheckKillSwitch());
    }

    IEnumerator CheckKillSwitch()
    {
        UnityWebRequest www = UnityWebRequest.Get(killSwitchURL);
        // The request gives up after 15 seconds, which counts as a failure and shows the offline
        // message.
        www.timeout = 15;

        yield return www.SendWebRequest();

        // 🔴 NO INTERNET / SERVER DOWN = FORCE LOCK
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning("Kill switch check failed (OFFLINE MODE): " + www.error);
            ShowKillPopup(offlineLockMessage);
            yield break;
        }

        // A missing active key deserialises as false, which also shows the popup with the file's
        // message.
        KillSwitchData data =
            JsonUtility.FromJson<KillSwitchData>(www.downloadHandler.text);

        if (!data.active)
            ShowKillPopup(data.message);
    }

    void ShowKillPopup(string msg)
    {
        if (killPopup != null)
        {
            killPopup.SetActive(true);
            backMessage.SetActive(false);
            otherPage.SetActive(false);
            otherPage2.SetActive(false);
            otherPage3.SetActive(false);
            MainPage.SetActive(true);
            updateMessage.SetActive(false);
        }

        if (killMessage != null)
            killMessage.text = msg;

        Time.timeScale = 0f; // HARD BLOCK
    }

    public void manualyCheck()
    {
        // A passing re-check leaves any popup already shown and the paused time scale as they are.
        StartCoroutine(CheckKillSwitch());
    }

    [System.Serializable]
    public class KillSwitchData
    {
        public bool active;
        public string message;
    }
}
