/*
 * Shows both dropdowns' selected indices in the label when a button is clicked, or an error
 * message.
 */
using TMPro;

public class DropdownSample : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField] private TextMeshProUGUI text;
    [UnityEngine.SerializeField] private TMP_Dropdown dropdownWithoutPlaceholder;
    [UnityEngine.SerializeField] private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        // Only the placeholder dropdown's value is tested; -1 or below means no selection.
        text.text = dropdownWithPlaceholder.value > -1 ? "Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value : "Error: Please make a selection";
    }
}
