/*
 * Runs the daily reward panel: it shows whether the current Steam user may claim, counts down to
 * the next claim and performs the claim. On enable it rewires the claim button, copies username,
 * credit text and avatar from the shared SteamManager, and asks the server for the claim state. A
 * claimable state enables the button; otherwise a once-per-second countdown runs on the shared
 * secondsLeft field until it reaches zero and then enables the button. A claim posts the Steam ID,
 * shows the server's message, restarts the countdown, and on success fetches and pulses the
 * balance again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

public class DailyRewardManager : MonoBehaviour
{
    [Header("Dependencies")]
    public SteamManager steamManager;

    [Header("Server URLs")]
    public string getDailyUrl = "https://launcher-api.example/scripts/get_daily_reward.php";
    public string claimDailyUrl = "https://launcher-api.example/scripts/claim_daily_reward.php";

    [Header("User UI")]
    public TMP_Text txtUsername;
    public TMP_Text txtCredit;
    public Image imgProfilePicture;

    public Button claimButton;
    public TMP_Text timerText;
    public TMP_Text messageText;

    /// <summary>
    /// Handle of the running countdown, kept so OnDisable and a successful claim can stop it before
    /// another one starts.
    /// </summary>
    private Coroutine timerCoroutine;
    /// <summary>
    /// Seconds until the next claim; set from server replies and lowered by one each second in
    /// UpdateTimer.
    /// </summary>
    private float secondsLeft;

    private void OnEnable()
    {
        if (claimButton != null)
        {
            // OnEnable runs on every activation, so old listeners are removed first to keep
            // exactly one click handler.
            claimButton.onClick.RemoveAllListeners();
            claimButton.onClick.AddListener(OnClaimButtonClicked);
            // Stays disabled until the server reports that a claim is possible or the countdown
            // ends.
            claimButton.interactable = false;
        }

        RefreshUserUI();
        StartCoroutine(CheckDailyReward());
    }

    private void OnDisable()
    {
        // Ends the countdown when the panel is turned off; the next enable starts from a fresh
        // server check.
        if (timerCoroutine != null)
            StopCoroutine(timerCoroutine);
    }

    private void OnClaimButtonClicked()
    {
        Debug.Log("Claim button clicked");
        // Disabled at once so repeat clicks can't start a second claim while the request is in
        // flight.
        claimButton.interactable = false;
        StartCoroutine(ClaimDaily());
    }

    IEnumerator CheckDailyReward()
    {
        // Without a SteamManager no check is made, and the button stays disabled.
        if (steamManager == null)
        {
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("steam_id", steamManager.CurrentSteamID);

        using (UnityWebRequest www = UnityWebRequest.Post(getDailyUrl, form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("CheckDailyReward error: " + www.error);
                yield break;
            }

            // JsonUtility maps JSON keys onto DailyRewardResponse by field name; keys absent from
            // the reply keep their defaults of false, 0 or null.
            DailyRewardResponse response = JsonUtility.FromJson<DailyRewardResponse>(www.downloadHandler.text);
            secondsLeft = response.seconds_left;

            if (response.can_claim)
            {
                claimButton.interactable = true;
                timerText.text = "Claim your daily Reward now!";
            }
            else
            {
                claimButton.interactable = false;
                // The countdown runs only when the claim is not yet available.
                timerCoroutine = StartCoroutine(UpdateTimer());
            }

            messageText.text = "Daily reward - Every 24h!";
        }
    }

    IEnumerator ClaimDaily()
    {
        WWWForm form = new WWWForm();
        form.AddField("steam_id", steamManager.CurrentSteamID);

        using (UnityWebRequest www = UnityWebRequest.Post(claimDailyUrl, form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("ClaimDaily error: " + www.error);
                claimButton.interactable = true;
                yield break;
            }

            DailyRewardResponse response = JsonUtility.FromJson<DailyRewardResponse>(www.downloadHandler.text);
            messageText.text = response.message;

            if (response.success)
            {
                // The claim reply's seconds_left seeds the new countdown, so 86400 first shows
                // 24:00:00.
                secondsLeft = response.seconds_left;

                // The old countdown is stopped first so two coroutines don't both decrement
                // secondsLeft.
                if (timerCoroutine != null)
                    StopCoroutine(timerCoroutine);

                timerCoroutine = StartCoroutine(UpdateTimer());

                yield return StartCoroutine(FetchAndUpdateCredit());
            }
            else
            {
                // On a refused claim, the countdown restarts from the secondsLeft already held
                // rather than a value from this reply.
                claimButton.interactable = false;
                timerCoroutine = StartCoroutine(UpdateTimer());
            }
        }
    }

    IEnumerator FetchAndUpdateCredit()
    {
        // Unlike the other requests in this class, the credit URL is fixed in code rather than set
        // in an inspector field.
        string url = "https://launcher-api.example/scripts/get_credit.php?steam_id=" + steamManager.CurrentSteamID;

        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("FetchAndUpdateCredit error: " + www.error);
                yield break;
            }

            // The reply's success and credit keys are read by field name; credit is displayed
            // rounded to a whole number.
            GetCreditResponseWrapper response = JsonUtility.FromJson<GetCreditResponseWrapper>(www.downloadHandler.text);

            if (response.success)
            {
                txtCredit.text = "Credit: " + response.credit.ToString("0");
                StartCoroutine(AnimateCreditUpdate());
            }
        }
    }

    IEnumerator UpdateTimer()
    {
        // The loop ends once secondsLeft is 0 or less, so a starting value of 0 enables the button
        // immediately.
        while (secondsLeft > 0)
        {
            // For 3725 seconds, hours = 1, minutes = 125 / 60 = 2 and seconds = 5, shown as
            // 01:02:05.
            int hours = Mathf.FloorToInt(secondsLeft / 3600);
            int minutes = Mathf.FloorToInt((secondsLeft % 3600) / 60);
            int seconds = Mathf.FloorToInt(secondsLeft % 60);

            timerText.text = string.Format("Claim it again in: {0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);

            // WaitForSeconds uses scaled time, so the countdown doesn't advance while
            // Time.timeScale is 0.
            yield return new WaitForSeconds(1f);
            secondsLeft -= 1;
        }

        claimButton.interactable = true;
        timerText.text = "You can claim your daily reward now!";
    }

    private void RefreshUserUI()
    {
        if (steamManager == null) return;

        if (steamManager.txtUsername != null && txtUsername != null)
        {
            txtUsername.text = steamManager.txtUsername.text;
        }

        // Copies SteamManager's already formatted credit text instead of asking the server, then
        // pulses the label.
        if (steamManager.txtCredit != null && txtCredit != null)
        {
            txtCredit.text = steamManager.txtCredit.text;
            StartCoroutine(AnimateCreditUpdate());
        }

        if (steamManager.imgProfilePicture != null && imgProfilePicture != null)
        {
            imgProfilePicture.sprite = steamManager.imgProfilePicture.sprite;
            imgProfilePicture.preserveAspect = true;
        }
    }

    IEnumerator AnimateCreditUpdate()
    {
        Vector3 originalScale = txtCredit.transform.localScale;
        Vector3 targetScale = originalScale * 1.15f;

        float speed = 8f;
        float t = 0f;

        while (t < 1f)
        {
            t += Time.deltaTime * speed;
            txtCredit.transform.localScale = Vector3.Lerp(originalScale, targetScale, t);
            yield return null;
        }

        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * speed;
            txtCredit.transform.localScale = Vector3.Lerp(targetScale, originalScale, t);
            yield return null;
        }

        // Sets the exact starting scale after the shrink phase so no leftover scaling remains.
        txtCredit.transform.localScale = originalScale;
    }

    /// <summary>
    /// Holds the balance reply that FetchAndUpdateCredit reads, with fields named to match the JSON
    /// keys.
    /// </summary>
    [System.Serializable]
    private class GetCreditResponseWrapper
    {
        public bool success;
        public float credit;
    }

    [System.Serializable]
    public class DailyRewardResponse
    {
        public bool success;
        public bool can_claim;
        public int seconds_left;
        public float reward_amount;
        public string message;
    }
}
