using UnityEngine;

/// <summary>
/// Marks the room's phone object. It has no behaviour in this code; InventoryItem strips it from
/// inventory previews.
/// </summary>
public class Phone : MonoBehaviour
{
}
