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
