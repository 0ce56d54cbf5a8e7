/*
 * Copies the profile shown by the scene's SteamManager onto this screen's own elements. Awake
 * looks up that manager once, and RefreshProfileUI then reads its username and credit text,
 * picture sprite and userToken into the local fields. RefreshProfileUI does nothing when no
 * manager was found, so call it after Awake and again whenever the manager's data changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfileManager : MonoBehaviour
{
    [Header("UI Elements")]
    public TMP_Text txtUsername;
    public TMP_Text txtCredit;
    public Image imgProfilePicture;
    public TMP_Text token;

    private SteamManager steamManager;

    private void Awake()
    {
        // Find Steam Manager in the scene  
        steamManager = FindObjectOfType<SteamManager>();

        if (steamManager == null)
        {
            Debug.LogError("ProfileManager: SteamManager not found in scene!");
            return;
        }
    }

    // Call this to refresh the UI with current SteamManager data  
    public void RefreshProfileUI()
    {
        if (steamManager == null) return;

        // Update username  
        if (steamManager.txtUsername != null)
        {
            txtUsername.text = steamManager.txtUsername.text;
        }

        // Update credit  
        if (steamManager.txtCredit != null)
        {
            txtCredit.text = steamManager.txtCredit.text;
        }

        // Update profile picture  
        if (steamManager.imgProfilePicture != null && imgProfilePicture != null)
        {
            // The sprite reference is shared rather than duplicated, and preserveAspect keeps a
            // non-square picture from stretching to fill this image's rect.
            imgProfilePicture.sprite = steamManager.imgProfilePicture.sprite;
            imgProfilePicture.preserveAspect = true;
        }
        if (steamManager.privateProfileNote != null)
        {
          
            token.text = steamManager.userToken;

        }


    }


}
