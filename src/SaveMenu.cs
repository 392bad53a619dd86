/*
 * Shows how many items the current room holds. A static instance lets other code restart the
 * count, which runs as a coroutine over several frames and fills a rich-text template with totals
 * and plural endings. Awake also builds the save slot list by cloning a slot row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SaveMenu : MonoBehaviour
{
    private const string counterText = "Items in this room: <color=#A7CBD9><b>{0}</b></color>\n<size=12><color=#A7CBD9><b>{1}</b></color> object{2}, <color=#A7CBD9><b>{3}</b></color> system{4} and <color=#A7CBD9><b>{5}</b></color> game{6}.</size>";

    public Text counter;
    private static SaveMenu instance;

    private void Awake()
    {
        instance = this;

        // The second SaveSlot row is the template; cloning it Settings.MaxSaveSlots times appends
        // rows whose sibling index becomes their slot number.
        GameObject slot = GetComponentsInChildren<SaveSlot>()[1].gameObject;

        for (int i = 0; i < Settings.MaxSaveSlots; i++)
        {
            Instantiate(slot, slot.transform.parent);
        }
    }

    private void OnEnable()
    {
        RefreshItemCounter();
    }

    public static void RefreshItemCounter(bool delay = false)
    {
        if (instance != null && instance.isActiveAndEnabled)
        {
            // Stopping first leaves only the newest count running, so an older count never
            // overwrites the text.
            instance.StopAllCoroutines();
            instance.StartCoroutine(instance.CountItems(delay));
        }
    }

    public IEnumerator CountItems(bool delay)
    {
        counter.text = string.Format(counterText, "...", "...", "s", "...", "s", "...", "s");

        if (delay)
        {
            yield return new WaitForSeconds(0.3f);
        }

        int objects = 0;

        foreach (Selectable s in FindObjectsOfType<Selectable>())
        {
            string name = s.gameObject.name;

            // Replace strips every "(Clone)" so the name matches the prefab key.
            if (name.EndsWith("(Clone)"))
            {
                name = name.Replace("(Clone)", "");
            }

            if (InventoryDatabase.ContainsPrefab(name))
            {
                objects++;
            }
        }

        // Each yield return null spreads the searches over separate frames.
        yield return null;

        foreach (CompoundObject c in FindObjectsOfType<CompoundObject>())
        {
            string name = c.gameObject.name;

            if (name.EndsWith("(Clone)"))
            {
                name = name.Replace("(Clone)", "");
            }

            if (InventoryDatabase.ContainsPrefab(name))
            {
                // A matching compound object adds the count of its children, not itself.
                objects += c.children.Count;
            }
        }

        yield return null;

        int systems = 0;

        foreach (GameSystem gs in FindObjectsOfType<GameSystem>())
        {
            if (gs.GetComponent<ScreenController>() == null)
            {
                systems++;
            }
        }

        yield return null;

        int games = FindObjectsOfType<GameMedium>().Length;
        int total = objects + systems + games;
        // Each ending is empty only for a count of exactly one, giving 1 object but 0 systems and
        // 2 games.
        counter.text = string.Format(counterText, total, objects, objects == 1 ? "" : "s", systems, systems == 1 ? "" : "s", games, games == 1 ? "" : "s");
    }
}
