/*
 * Shows the player's credit balance and purchase history in the launcher UI. Each time the
 * component is enabled, it requests the balance for the current Steam ID, writes it as a whole
 * number and plays a short pulse on the credit label. It also copies the username text straight
 * from the shared SteamManager. Opening the transactions popup shows the panel and starts a
 * request; on success, that request clears the content container and spawns one prefab row per
 * returned transaction. A failed request, unparsable JSON or a success flag that isn't true leaves
 * the UI as it was.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

public class BuyCreditScript : MonoBehaviour
{
    [Header("Dependencies")]
    public SteamManager steamManager;

    [Header("User UI")]
    public TMP_Text txtCredit;
    public TMP_Text txtUsername;

    [Header("Transactions")]
    public GameObject transactionsPopup;        // The transactions popup panel
    public Transform transactionsContent;       // The content container inside ScrollView
    public GameObject transactionItemPrefab;    // Prefab with Date, Pack, Credit, Session fields

    [Header("Server URLs")]
    public string getCreditUrl = "https://launcher-api.example/scripts/get_credit.php";
    public string transactionsUrl = "https://launcher-api.example/scripts/get_transactions.php";

    private void OnEnable()
    {
        // Runs on every enable, so showing this panel again refreshes the balance; the label
        // changes only when the request finishes some frames later, while the username copy below
        // is immediate.
        StartCoroutine(FetchAndUpdateCredit());
        getUsername();
    }

    // ----------------- Fetch Credit -----------------
    IEnumerator FetchAndUpdateCredit()
    {
        // With a CurrentSteamID of 123, the request goes to the base URL followed by
        // ?steam_id=123.
        string url = getCreditUrl + "?steam_id=" + steamManager.CurrentSteamID;
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
                yield break;

            JObject json;
            try { json = JObject.Parse(www.downloadHandler.text); }
            catch { yield break; }

            // The ?. chain compared with true treats a missing success field like false, so only
            // an explicit true updates the label.
            if (json["success"]?.Value<bool>() == true)
            {
                // A missing credit field shows as 0, and the "0" format rounds to a whole number,
                // so 42.6 is shown as Credit: 43.
                float credit = json["credit"]?.Value<float>() ?? 0f;
                txtCredit.text = "Credit: " + credit.ToString("0");
                StartCoroutine(AnimateCreditUpdate());
            }
        }
    }

    public void getUsername(){
      // steamManager is dereferenced before the checks, so it must be assigned; either label may
      // be unassigned and then nothing is copied.
      if(steamManager.txtUsername != null && txtUsername != null)
            {
                txtUsername.text = steamManager.txtUsername.text;
            }
    }

    IEnumerator AnimateCreditUpdate()
    {
        // The scale read here is the baseline for both phases; at speed 8, t reaches 1 after about
        // 0.125 s of frame time, so grow and shrink each take roughly an eighth of a second.
        Vector3 originalScale = txtCredit.transform.localScale;
        Vector3 targetScale = originalScale * 1.15f;
        float speed = 8f;

        float t = 0;
        while (t < 1f)
        {
            t += Time.deltaTime * speed;
            // On the last frame t can pass 1, but Vector3.Lerp clamps t, so the scale stops
            // exactly at 1.15 times the baseline.
            txtCredit.transform.localScale = Vector3.Lerp(originalScale, targetScale, t);
            yield return null;
        }

        t = 0;
        while (t < 1f)
        {
            t += Time.deltaTime * speed;
            // The same timing runs in reverse, bringing the label back to the scale it had when
            // the pulse began.
            txtCredit.transform.localScale = Vector3.Lerp(targetScale, originalScale, t);
            yield return null;
        }
    }

    // ----------------- Transactions -----------------
    public void OpenTransactionsPopup()
    {
        // The panel appears at once; its rows are replaced only after the request succeeds, so
        // earlier rows stay visible until then.
        transactionsPopup.SetActive(true);
        StartCoroutine(FetchTransactions());
    }

    public void CloseTransactionsPopup()
    {
        // Only hides the panel; existing rows remain in the container until the next successful
        // fetch clears them.
        transactionsPopup.SetActive(false);
    }

    IEnumerator FetchTransactions()
    {
        string url = transactionsUrl + "?steam_id=" + steamManager.CurrentSteamID;

        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                yield break;
            }

            TransactionResponse response;
            try
            {
                // TransactionResponse is filled by matching JSON keys to its fields; if parsing
                // throws, the coroutine ends and the list is not touched.
                response = JsonConvert.DeserializeObject<TransactionResponse>(www.downloadHandler.text);
            }
            catch
            {
                yield break;
            }

            // A response with success false keeps the old rows.
            if (!response.success)
            {
                yield break;
            }

            // Clear old entries
            foreach (Transform child in transactionsContent)
                Destroy(child.gameObject);

            // Populate
            foreach (var t in response.transactions)
            {
                // Each row is parented to the content container, and the prefab must carry a
                // TransactionItemUI component, since its fields are used without a null check.
                GameObject item = Instantiate(transactionItemPrefab, transactionsContent);
                TransactionItemUI ui = item.GetComponent<TransactionItemUI>();

                // DateTime.Parse reads the server string with the current culture and the row
                // keeps only year-month-day; a value it cannot parse throws out of the coroutine,
                // so later rows are not built.
                ui.txtDate.text = DateTime.Parse(t.date).ToString("yyyy-MM-dd");
                // The leading $ inside the quotes is literal text, so a pack_usd of 10 displays as
                // $10 Pack.
                ui.txtPack.text = $"${t.pack_usd} Pack";
                ui.txtCredits.text = $"{t.credits} credits";
                ui.txtSession.text = t.session_id;
            }
        }
    }
}
