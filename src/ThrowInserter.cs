/*
 * Briefly after its object appears, tries to plug it into a game system it bumps: a matching hit
 * attaches the medium over the network. The component removes itself after one second, after four
 * collisions, when grabbed, or when its socket is unavailable.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class ThrowInserter : MonoBehaviour
{
    Socket socket;
    float lifeTime;
    int collisions;

    void Awake()
    {
        socket = GetComponentInChildren<Socket>();
    }

    void Update()
    {
        lifeTime += Time.deltaTime;
        if(socket == null || !socket.IsAvailable || ObjectGrabber.carriedObject == gameObject || HandGrabber.IsGrabbed(gameObject) || lifeTime >= 1 || collisions > 3)
        {
            Destroy(this);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        collisions++;
        Socket systemSocket = collision.gameObject.GetComponent<GameSystem>()?.GameSocket;
        // The system's typeData is a '|'-separated list that must contain this socket's typeData
        // as a whole entry. Example: "A|B" accepts "B" but not "A|".
        if (systemSocket && systemSocket.IsAvailable && systemSocket.gameSystem.SystemState.IsSocketAvailable && Regex.IsMatch(systemSocket.typeData, @"(^|\|)" + Regex.Escape(socket.typeData) + @"($|\|)")) {
            NetworkPlayer.AttachMedium(systemSocket.OwnerObject, socket.OwnerObject, true);
            Destroy(this);
        }
    }
}
