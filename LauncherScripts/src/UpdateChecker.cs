/*
 * On start, downloads a small JSON document naming the latest version and its download link, and
 * compares that version with currentVersion. If the server's version is higher, it opens the
 * update popup. The popup's DownloadButton child is then rewired to open the link and quit the
 * application.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

public class UpdateChecker : MonoBehaviour
{
    [Serializable]
    public class VersionData
    {
        public string version;
        public string url;
    }

    public string versionFileURL = "https://dalretia.com/version/version.json";
    public string currentVersion = "1.1.0"; // Set this in build
    public GameObject updatePopup;
    public TMP_Text updateText;

    private void Start()
    {
        StartCoroutine(CheckForUpdate());
    }

    private IEnumerator CheckForUpdate()
    {
        using UnityWebRequest www = UnityWebRequest.Get(versionFileURL);
        // The using declaration disposes the request when the coroutine ends, including through
        // the yield break below.
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning("Failed to check for updates: " + www.error);
            yield break;
        }

        VersionData versionInfo = JsonUtility.FromJson<VersionData>(www.downloadHandler.text);

        if (IsNewerVersion(versionInfo.version, currentVersion))
        {
            ShowUpdatePopup(versionInfo.url, versionInfo.version);
        }
    }

    private bool IsNewerVersion(string serverVersion, string localVersion)
    {
        // System.Version compares components as integers, so 1.10.0 outranks 1.9.0, which a string
        // comparison would not.
        return new Version(serverVersion) > new Version(localVersion);
    }

    private void ShowUpdatePopup(string downloadUrl, string newVersion)
    {
        if (updatePopup != null)
        {
            updatePopup.SetActive(true);
        }

        if (updateText != null)
        {
            updateText.text = "A new version (" + newVersion + ") is available. \n\nPlease download and launch the latest version to continue using all features and ensure compatibility with the latest Steam API.";
        }

        // Make the Download button clickable
        Button downloadButton = updatePopup.transform.Find("DownloadButton").GetComponent<Button>();

        // Clearing listeners first keeps repeated popups from stacking several click handlers.
        downloadButton.onClick.RemoveAllListeners();
        downloadButton.onClick.AddListener(() =>
        {
            Application.OpenURL(downloadUrl);
            Application.Quit();
        });
    }
}
