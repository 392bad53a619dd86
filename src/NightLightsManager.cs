/*
 * Turns the lights on when the lamps curve evaluates to exactly 1 at the current time of day, and
 * off otherwise; Update restarts SetLights only when that result changes, and SetLights switches
 * one light per 0.1 real seconds.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class NightLightsManager : MonoBehaviour
{
    public AnimationCurve lamps;
    public GameObject[] lights;

    bool lastEnabled;
    int[] order;

    WaitForSecondsRealtime lightsWait = new WaitForSecondsRealtime(0.1f);

    void Start()
    {
        // Starting opposite to the curve's current result makes the first Update run SetLights.
        lastEnabled = !(lamps.Evaluate(TimeManager.Time) == 1f);
    }

    float lastTime = -1f;

    void Update()
    {
        if (lastTime != TimeManager.Time)
        {
            if (lastEnabled != (lamps.Evaluate(TimeManager.Time) == 1f))
            {
                StopCoroutine("SetLights");
                StartCoroutine("SetLights");

                lastEnabled = lamps.Evaluate(TimeManager.Time) == 1f;
            }

            lastTime = TimeManager.Time;
        }
    }

    IEnumerator SetLights()
    {
        bool enable = lamps.Evaluate(TimeManager.Time) == 1f;
        // Index 0 always goes first, and indices 1 to Length-1 follow in random order.
        order = Enumerable.Range(0, 1).Concat(Enumerable.Range(1, lights.Length - 1).OrderBy(b => Random.value)).ToArray();
        for (int i = 0; i < order.Length; i++)
        {
            lights[order[i]].SetActive(enable);
            yield return lightsWait;
        }
    }
}
