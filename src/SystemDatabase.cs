/*
 * System entries form an inheritance chain. Each field getter returns its local value only when
 * its overridden flag is set or no base exists; otherwise it reads the base, up to
 * DefaultTemplate. Bases are found lazily by stored name through SystemDatabase.FindName, with
 * DefaultTemplate as fallback. SystemDatabase holds the template and the entry list. It looks
 * entries up by exact system string, by the part before '|', or by systemName tokens on the
 * prefab's GameSystem component, with a "Generic" entry as the last resort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

[Serializable]
public class SystemData
{
    [HideInInspector] public string name;

    [HideInInspector] public string baseSystemDataName;
    /// <summary>
    /// Cache for the resolved base; not serialized, so after loading it is looked up again from
    /// baseSystemDataName.
    /// </summary>
    [NonSerialized] public SystemData _baseSystemData;
    public SystemData BaseSystemData
    {
        get
        {
            if (_baseSystemData == null)                    //Look up the BaseGameSystemData if missing
            {
                _baseSystemData = SystemDatabase.FindName(baseSystemDataName);
            }
            // A failed lookup or a self-reference redirects to DefaultTemplate; as FindName only
            // searches the list, a base named "DefaultTemplate" also ends here.
            if (_baseSystemData == null || _baseSystemData == this)    //All GameSystemsData must have a parent except DefaultTemplate
            {
                if (this != SystemDatabase.DefaultTemplate)
                {
                    _baseSystemData = SystemDatabase.DefaultTemplate;
                }
            }
            return _baseSystemData;
        }
        set
        {
            _baseSystemData = value;
        }
    }

    //----

    [HideInInspector] public bool system_overridden;
    public string _system = "";
    public string System
    {
        get
        {
            // E.g. an entry whose base is DefaultTemplate and whose flag is false returns
            // "DefaultTemplate" regardless of its own _system.
            if (system_overridden || BaseSystemData == null)
            {
                return _system;
            }
            else
            {
                return BaseSystemData.System;
            }
        }
        // Only the local value changes; without system_overridden set, a getter with a base keeps
        // reading the base.
        set
        {
            _system = value;
        }
    }

    [HideInInspector] public bool variation_overridden;
    public string _variation = "";
    public string Variation
    {
        get
        {
            if (variation_overridden || BaseSystemData == null)
            {
                return _variation;
            }
            else
            {
                return BaseSystemData.Variation;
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
            if (prefab_overridden || BaseSystemData == null)
            {
                return _prefab;
            }
            else
            {
                return BaseSystemData.Prefab;
            }
        }
        set
        {
            _prefab = value;
        }
    }

    /// <summary>
    /// Uses resolved values, so an entry inheriting System "Arcade" with local Variation "B" and
    /// both flags set as needed gives "Arcade|B"; empty System gives the placeholder.
    /// </summary>
    public void UpdateBaseName()
    {
        if (!string.IsNullOrEmpty(System))
        {
            if (!string.IsNullOrEmpty(Variation))
            {
                name = System + "|" + Variation;
            }
            else
            {
                name = System;
            }
        }
        else
        {
            name = "Unnamed SystemData";
        }

        if (BaseSystemData != null)
        {
            // Saves the base's display name so the link can be resolved again after reload.
            baseSystemDataName = BaseSystemData.ToString();
        }

    }

    public override string ToString()
    {
        if (!string.IsNullOrEmpty(name))
        {
            return name;
        }
        else
        {
            return BaseSystemData.ToString();
        }
    }
}

public class SystemDatabase : ScriptableObject
{
    /// <summary>
    /// The setter writes _system, and FindName never returns the template, so it has no base.
    /// </summary>
    public SystemData _defaultTemplate = new SystemData { name = "DefaultTemplate", System = "DefaultTemplate" };
    public List<SystemData> _systemDataList = new List<SystemData>();

    private static SystemDatabase _instance = null;
    public static SystemDatabase Instance
    {
        get
        {
            if (!_instance)
                _instance = Resources.FindObjectsOfTypeAll<SystemDatabase>()[0];
            return _instance;
        }
    }

    public static SystemData DefaultTemplate
    {
        get
        {
            return Instance._defaultTemplate;
        }
    }

    public static List<SystemData> SystemDataList
    {
        get
        {
            return Instance._systemDataList;
        }
    }

    //----

    public static SystemData FindName(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        // First entry whose stored name matches, or null.
        return SystemDataList.Find(systemData => systemData.name == name);
    }

    public static SystemData FindSystem(string system)
    {
        if (string.IsNullOrEmpty(system))
            return null;

        SystemData systemData;

        // E.g. "Arcade|B" tries an exact System match, then entries whose System is "Arcade", then
        // "Generic"; null if all three miss.
        systemData =
            //look for perfect match
            SystemDataList.Find(systemData => systemData.System == system) ??

            //look for approximate match
            SystemDataList.Find(systemData => systemData.System == system.Split('|')[0]) ??

            //fallback
            SystemDataList.Find(systemData => systemData.System == "Generic");
        
        return systemData;
    }

    //For supported system
    public static List<SystemData> FindCompatibleSystems(string system)
    {
        // Empty input gives null rather than the fallback list below.
        if (string.IsNullOrEmpty(system))
            return null;

        // Matches system as a whole '|'-separated token of the prefab's systemName, e.g. "NES"
        // matches "NES|Famicom" but not "SNES". Entries without a Prefab with a GameSystem
        // component are passed over.
        List<SystemData> systemDataList =
            SystemDataList.FindAll(systemData => systemData.Prefab && systemData.Prefab.GetComponent(out GameSystem gameSystem) && Regex.IsMatch(gameSystem.systemName, @"(^|\|)" + Regex.Escape(system) + @"($|\|)"));

        // Any matching entry suppresses the "Generic" fallback.
        if (systemDataList.Count > 0)
        {
            return systemDataList;
        }
        else
        {
            List<SystemData> genericDataList = new List<SystemData>();

            // The list holds one element, which is null when no "Generic" entry exists.
            genericDataList.Add(SystemDataList.Find(systemData => systemData.System == "Generic"));    //fallback
            
            return genericDataList;
        }
    }

    //For inspector
    public static string[] GetSystemsNames()
    {
        List<string> nameList = new List<string>();

        // The template comes first, so list entries start at index 1 in the returned array.
        nameList.Add(DefaultTemplate.ToString());
        nameList.AddRange(SystemDataList.Select(systemData => systemData.name));

        return nameList.ToArray();
    }
}
