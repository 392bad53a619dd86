using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the netplay menu's player list, showing its player's name and, for another player,
/// the toggle that mutes that player's voice here. NetplayMenu only adds rows, so a row removes
/// itself once its player has left.
/// </summary>
public class LobbyPlayer : MonoBehaviour
{
    public NetworkPlayer networkPlayer;

    [SerializeField]
    private Text playerName;

    [SerializeField]
    private Toggle mute;

    private void Start()
    {
        // Players are muted by the device identifier they joined with, known where their join
        // arrived; the toggle shows only for another player whose identifier is known.
        if (ReferenceEquals(networkPlayer, null)) return;
        string identifier = networkPlayer.deviceIdentifier;
        mute.gameObject.SetActive(!networkPlayer.isLocalPlayer && !string.IsNullOrEmpty(identifier));
        mute.isOn = VoiceManager.GetLocallyMuted(identifier);
        mute.onValueChanged.AddListener(muted => VoiceManager.SetLocallyMuted(identifier, muted));
    }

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
