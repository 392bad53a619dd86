/*
 * Medium entries form an inheritance chain. Each field getter returns the local value only when
 * its overridden flag is set or no base exists; otherwise it asks the base, and so on up to
 * DefaultTemplate. The base is resolved lazily by name through MediumDatabase.FindName and falls
 * back to DefaultTemplate. MediumDatabase is a singleton asset holding the template and the entry
 * list, and FindMedium matches on the resolved Medium with a "Generic" fallback. UpdateBaseName
 * rebuilds the entry's name and stores its base's name, which is how the link is found again,
 * since the cached base reference is not serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class MediumData
{
    [HideInInspector] public string name;

    [HideInInspector] public string baseMediumDataName;
    /// <summary>
    /// Cache for the resolved base; not serialized, so after loading it is rebuilt from
    /// baseMediumDataName on first access.
    /// </summary>
    [NonSerialized] public MediumData _baseMediumData;
    public MediumData BaseMediumData
    {
        get
        {
            if (_baseMediumData == null)                    //Look up the BaseMediumData if missing
            {
                _baseMediumData = MediumDatabase.FindName(baseMediumDataName);
            }
            // A failed lookup or a self-reference redirects to DefaultTemplate. Since FindName
            // only searches the list, a base name of "DefaultTemplate" also lands here;
            // DefaultTemplate itself keeps whatever the lookup gave.
            if (_baseMediumData == null || _baseMediumData == this)    //All GameSystemsData must have a parent except DefaultTemplate
            {
                if (this != MediumDatabase.DefaultTemplate)
                {
                    _baseMediumData = MediumDatabase.DefaultTemplate;
                }
            }
            return _baseMediumData;
        }
        set
        {
            _baseMediumData = value;
        }
    }

    //----

    [HideInInspector] public bool medium_overridden;
    public string _medium = "";
    public string Medium
    {
        get
        {
            // E.g. an entry with medium_overridden false whose base is DefaultTemplate returns
            // "DefaultTemplate", whatever its own _medium holds.
            if (medium_overridden || BaseMediumData == null)
            {
                return _medium;
            }
            else
            {
                return BaseMediumData.Medium;
            }
        }
        // Writes only the local value and leaves the overridden flag alone, so a getter with a
        // base ignores it until the flag is set.
        set
        {
            _medium = value;
        }
    }

    [HideInInspector] public bool variation_overridden;
    public string _variation = "";
    public string Variation
    {
        get
        {
            if (variation_overridden || BaseMediumData == null)
            {
                return _variation;
            }
            else
            {
                return BaseMediumData.Variation;
            }
        }
        set
        {
            _variation = value;
        }
    }

    [HideInInspector] public bool prefab_overridden;
    public GameObject _prefab;
    public GameObject Prefab
    {
        get
        {
            if (prefab_overridden || BaseMediumData == null)
            {
                return _prefab;
            }
            else
            {
                return BaseMediumData.Prefab;
            }
        }
        set
        {
            _prefab = value;
        }
    }

    [HideInInspector] public bool labelTextRenderer_overridden;
    public LabelTextRenderer _labelTextRenderer;
    public LabelTextRenderer LabelTextRenderer
    {
        get
        {
            if (labelTextRenderer_overridden || BaseMediumData == null)
            {
                return _labelTextRenderer;
            }
            else
            {
                return BaseMediumData.LabelTextRenderer;
            }
        }
        set
        {
            _labelTextRenderer = value;
        }
    }

    [HideInInspector] public bool labelOverlay_overridden;
    public Texture2D _labelOverlay;
    public Texture2D LabelOverlay
    {
        get
        {
            if (labelOverlay_overridden || BaseMediumData == null)
            {
                return _labelOverlay;
            }
            else
            {
                return BaseMediumData.LabelOverlay;
            }
        }
        set
        {
            _labelOverlay = value;
        }
    }

    /// <summary>
    /// Built from the resolved, possibly inherited values, e.g. Medium "Tape" and Variation "Long"
    /// give "Tape|Long"; an empty Medium gives the placeholder name.
    /// </summary>
    public void UpdateBaseName()
    {
        if (!string.IsNullOrEmpty(Medium))
        {
            if (!string.IsNullOrEmpty(Variation))
            {
                name = Medium + "|" + Variation;
            }
            else
            {
                name = Medium;
            }
        }
        else
        {
            name = "Unnamed MediumData";
        }

        if (BaseMediumData != null)
        {
            // Stores the base's display name so FindName can find the base again after the cache
            // is lost.
            baseMediumDataName = BaseMediumData.ToString();
        }
    }

    public override string ToString()
    {
        // An empty name falls back to the base's string.
        if (!string.IsNullOrEmpty(name))
        {
            return name;
        }
        else
        {
            return BaseMediumData.ToString();
        }
    }
}

public class MediumDatabase : ScriptableObject
{
    /// <summary>
    /// The setter writes _medium, so the template holds its own values and has no base to inherit
    /// from.
    /// </summary>
    public MediumData _defaultTemplate = new MediumData { name = "DefaultTemplate", Medium = "DefaultTemplate" };
    public List<MediumData> _mediumDataList = new List<MediumData>();

    private static MediumDatabase _instance = null;
    public static MediumDatabase Instance
    {
        get
        {
            if (!_instance)
                _instance = Resources.FindObjectsOfTypeAll<MediumDatabase>()[0];
            return _instance;
        }
    }
    
    public static Material BlitOverlay
    {
        get
        {
            return Instance._blitOverlay;
        }
    }
    public Material _blitOverlay;

    public static MediumData DefaultTemplate
    {
        get
        {
            return Instance._defaultTemplate;
        }
    }

    public static List<MediumData> MediumDataList
    {
        get
        {
            return Instance._mediumDataList;
        }
    }

    //----

    public static MediumData FindName(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        // First entry whose stored name matches, or null.
        return MediumDataList.Find(mediumData => mediumData.name == name);
    }

    public static MediumData FindMedium(string medium)
    {
        if (string.IsNullOrEmpty(medium))
            return null;

        MediumData mediumData;

        // Compares the resolved Medium, so inherited values match too; the first match wins.
        mediumData = MediumDataList.Find(mediumData => mediumData.Medium == medium);
        
        if (mediumData == null)
        {
            // Stays null if no "Generic" entry exists either.
            mediumData = MediumDataList.Find(mediumData => mediumData.Medium == "Generic");  //fallback
        }

        return mediumData;
    }

    //For inspector
    public static string[] GetMediaNames()
    {
        List<string> nameList = new List<string>();

        // The template comes first, so list entries start at index 1 in the returned array.
        nameList.Add(DefaultTemplate.ToString());
        nameList.AddRange(MediumDataList.Select(mediumData => mediumData.name));

        return nameList.ToArray();
    }
}
