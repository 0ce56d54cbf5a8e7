/*
 * After Initialize stores the Steam ID, two coroutines run side by side, and each posts the ID as
 * the steam_id form field to a server script. One opens the gift popup on a first login; the other
 * opens the terms popup when acceptance is missing. Their replies may arrive in either order, so
 * both popups can be open at once. Accepting the terms posts again and hides the terms popup on
 * success. Closing the gift popup starts steamManager's AnimateCreditUpdate coroutine.
 */
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class UserManager : MonoBehaviour
{
    public GameObject giftPopup;
    public GameObject termsPopup;

    public string steamId;

    public SteamManager steamManager;

    public void Initialize(string fetchedSteamId)
    {
        steamId = fetchedSteamId;

        // Both coroutines read steamId, so it is assigned before either starts.
        StartCoroutine(CheckFirstLogin());
        StartCoroutine(CheckTermsAcceptance());
    }


    private IEnumerator CheckFirstLogin()
    {
        if (string.IsNullOrEmpty(steamId))
        {
            Debug.LogError("steamId is empty! Cannot check first login.");
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("steam_id", steamId);

        using (UnityWebRequest www = UnityWebRequest.Post("https://dalretia.com/scripts/first_check.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("API Error: " + www.error);
            }
            else
            {
                string response = www.downloadHandler.text;
                Debug.Log("PHP response: " + response);

                try
                {
                    JObject json = JObject.Parse(response);
                    // The && short-circuits, so first_time_login is read only when success is
                    // true; a missing key makes Value throw, which the catch below logs.
                    if (json["success"].Value<bool>() && json["first_time_login"].Value<bool>())
                    {
                        if (giftPopup != null)
                            giftPopup.SetActive(true);
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError("JSON Parse Error: " + e.Message);
                }
            }
        }
    }



    IEnumerator CheckTermsAcceptance()
    {
        // Unlike the first-login check, an empty ID ends this one without logging.
        if (string.IsNullOrEmpty(steamId))
            yield break;

        WWWForm form = new WWWForm();
        form.AddField("steam_id", steamId);

        using (UnityWebRequest www = UnityWebRequest.Post("https://dalretia.com/scripts/check_terms.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("Terms check error: " + www.error);
            }
            else
            {
                try
                {
                    JObject json = JObject.Parse(www.downloadHandler.text);
                    // The popup opens only when the server reports success and accepted is false;
                    // a failed request or a false success leaves it hidden.
                    if (json["success"].Value<bool>() && !json["accepted"].Value<bool>())
                    {
                        if (termsPopup != null)
                            termsPopup.SetActive(true);
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Terms JSON Error: " + e.Message);
                }
            }
        }
    }

    public void OnAcceptTermsClicked()
    {
        StartCoroutine(AcceptTermsOnServer());
    }

    IEnumerator AcceptTermsOnServer()
    {
        WWWForm form = new WWWForm();
        // This relies on steamId from Initialize, and the server must report success for the popup
        // to close.
        form.AddField("steam_id", steamId);

        using (UnityWebRequest www = UnityWebRequest.Post("https://dalretia.com/scripts/accept_terms.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                var json = JObject.Parse(www.downloadHandler.text);
                if (json["success"].Value<bool>())
                {
                    Debug.Log("Terms & Conditions accepted");
                    if (termsPopup != null)
                        termsPopup.SetActive(false);
                }
            }
        }
    }


    public void CloseGiftPopup()
    {
        // The coroutine is started on steamManager, so it runs under that object's lifetime and
        // keeps going after this popup is hidden.
        steamManager.StartCoroutine(steamManager.AnimateCreditUpdate());
        if (giftPopup != null)
            giftPopup.SetActive(false);
    }


}
