/*
 * Drives a VCR front display. While the system is on, it shows the video's playback time;
 * otherwise it shows a clock from the time manager with a blinking colon. Each frame, Update
 * compares cached hour, minute and second values with the source and rewrites text only when one
 * changes.
 */
using UnityEngine;
using TMPro;

public class VCRDisplay : MonoBehaviour
{
    public bool _12HoursMode;

    public GameObject play;
    public GameObject am;
    public GameObject pm;
    public TextMeshProUGUI hourText;
    public TextMeshProUGUI hoursText;
    public TextMeshProUGUI minutesText;
    public GameObject colon;
    public GameObject playIcon;
    public GameSystemState systemState;
    public NetworkVideo networkVideo;

    private int hours = -1;
    private int minutes = -1;
    private int seconds = -1;

    // Update is called once per frame
    void Update()
    {
        if (systemState != null && systemState.IsOn != play.activeSelf)
        {
            play.SetActive(systemState.IsOn);
            playIcon.SetActive(systemState.IsOn);
            // -1 never equals a time part, so the next frame redraws every field in the new mode.
            hours = minutes = seconds = -1;
        }

        if (play.activeSelf)
        {
            if (!colon.activeSelf)
                colon.SetActive(true);
            if (am.activeSelf)
                am.SetActive(false);
            if (pm.activeSelf)
                pm.SetActive(false);

            var span = System.TimeSpan.FromSeconds(networkVideo.time);
            if (hours != span.Hours)
            {
                // Only one hour digit is shown, so hours wrap mod 10, and an hour of 0 hides that
                // field. The "0:" format writes the digit followed by a literal colon.
                hours = span.Hours % 10;
                hourText.text = hours.ToString("0:");
                hourText.gameObject.SetActive(hours > 0);
            }

            if (minutes != span.Minutes)
            {
                minutes = span.Minutes;
                // During playback, the fields named for hours and minutes show minutes and
                // seconds. For example, 3725 s shows 1:, 02 and 05.
                hoursText.text = minutes.ToString("00");
            }

            if (seconds != span.Seconds)
            {
                seconds = span.Seconds;
                minutesText.text = seconds.ToString("00");
            }
        }
        else
        {
            if(hourText.gameObject.activeSelf)
                hourText.gameObject.SetActive(false);
            // The colon follows the wall clock, lit during even seconds.
            bool setColon = System.DateTime.Now.Second % 2 == 0;
            if (colon.activeSelf != setColon)
                colon.SetActive(setColon);

            if (hours != TimeManager.TimeSpan.Hours)
            {
                hours = TimeManager.TimeSpan.Hours;
                if (_12HoursMode)
                {
                    // Adding the span to the default DateTime gives a time of day that "hh"/"tt"
                    // can format; "tt" is read in the invariant culture, whose designator is "AM".
                    var time = new System.DateTime().Add(TimeManager.TimeSpan);
                    // "hh" gives the 12-hour value, so 13:05 shows 01 with PM lit.
                    hoursText.text = time.ToString("hh");
                    bool setAM = time.ToString("tt", System.Globalization.CultureInfo.InvariantCulture).Equals("AM");
                    am.SetActive(setAM);
                    pm.SetActive(!setAM);
                }
                else
                {
                    hoursText.text = hours.ToString("00");
                }
            }
            if (minutes != TimeManager.TimeSpan.Minutes)
            {
                minutes = TimeManager.TimeSpan.Minutes;
                minutesText.text = minutes.ToString("00");
            }
        }
    }
}
