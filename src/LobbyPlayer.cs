using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the netplay menu's player list, showing its player's name. NetplayMenu only adds
/// rows, so a row removes itself once its player has left.
/// </summary>
public class LobbyPlayer : MonoBehaviour
{
    public NetworkPlayer networkPlayer;

    [SerializeField]
    private Text playerName;

    private void Update()
    {
        // The template row never has a player; a row whose player object is gone goes too.
        if (ReferenceEquals(networkPlayer, null)) return;
        if (!networkPlayer)
        {
            Destroy(gameObject);
            return;
        }
        if (playerName.text != networkPlayer.playerName)
        {
            playerName.text = networkPlayer.playerName;
        }
    }
}
