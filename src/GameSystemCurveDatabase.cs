/*
 * Asset of named animation curves plus default forward and back curves, reached through a static
 * instance found lazily among loaded objects. Name lookups scan the curves array in order, so the
 * first entry with a matching name wins.
 */
using System.Linq;
using UnityEngine;

public class GameSystemCurveDatabase : ScriptableObject
{
    public AnimationCurve defaultForward;
    public AnimationCurve defaultBack;

    public static GameSystemCurveDatabase Instance
    {
        get
        {
            if (!_instance)
                _instance = Resources.FindObjectsOfTypeAll<GameSystemCurveDatabase>()[0];
            return _instance;
        }
    }
    private static GameSystemCurveDatabase _instance = null;

    public static string[] GetCurveNameList()
    {
        return Instance.curves.Select(item => item.name).ToArray();
    }

    public static int GetCurveIndex(string name)
    {
        // Gives -1 when no entry has the name.
        return System.Array.FindIndex(Instance.curves, item => item.name == name);
    }

    public static AnimationCurve FindCurve(string name)
    {
        // An unknown name gives null, as does a null entry in the array.
        var item = Instance.curves.FirstOrDefault(item => item.name == name);
        return item == null? null: item.animationCurve;
    }

    public GameSystemCurve[] curves;
}

[System.Serializable]
public class GameSystemCurve
{
    public string name;
    public AnimationCurve animationCurve;
}
