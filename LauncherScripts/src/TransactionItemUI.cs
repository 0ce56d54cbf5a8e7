/*
 * Holds references to four text fields for date, pack, credits and session, with no behaviour of
 * its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TransactionItemUI : MonoBehaviour
{
    public TMP_Text txtDate;
    public TMP_Text txtPack;
    public TMP_Text txtCredits;
    public TMP_Text txtSession;
    
}
