/*
 * Shows a one-time prompt for the random-events setting: it removes itself when a non-negative
 * value is already stored, otherwise holds a choice until Confirm writes it.
 */
using UnityEngine;

public class SettingsWizard : MonoBehaviour
{

    private int value;

    private void Awake()
    {
        if (Settings.NoFilePermission)
        {
            transform.Find("FilePermissionWarning").gameObject.SetActive(true);
            // Returning here leaves the wizard open with only the warning shown.
            return;
        }

        value = Settings.RandomEvents;

        if (value >= 0)
        {
            Destroy(gameObject);
        }
    }

    public void SetValue(int value)
    {
        this.value = value;
    }

    public void Confirm()
    {
        Settings.RandomEvents = value;
        Destroy(gameObject);
    }

}
