/*
 * Holds database assets set in the inspector as one array.
 */
using UnityEngine;

public class DatabasesContainer : MonoBehaviour
{
    public ScriptableObject[] databases;
}
