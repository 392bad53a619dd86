/*
 * Runs coroutines for code without its own MonoBehaviour on one host object, created on first use
 * and kept across scene loads.
 */
using System.Collections;
using UnityEngine;

public class CoroutineManager : MonoBehaviour
{
    private static CoroutineManager _instance = null;

    public static CoroutineManager Instance
    {
        get
        {
            // Unity's == also treats a destroyed host as null, so a new one is made then.
            if (_instance == null)
            {
                _instance = new GameObject("CoroutineManager").AddComponent<CoroutineManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }

    public static Coroutine Start(IEnumerator routine)
    {
        return Instance.StartCoroutine(routine);
    }
}
