/*
 * Waits until the attached GameSystem reports a real system name (not empty and not "Generic"). It
 * then retags the child sockets with that name and registers this object with
 * LabelTextRendererManager under a "system: " key, so the name can be drawn onto the
 * "Generic_Label" renderer.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Updates the system renderer's title label once the system is defined.
/// </summary>
public class GenericSystem : MonoBehaviour, ILabelRenderer
{
	private int resolution = 512;
	[System.NonSerialized]
	public string title;

	private Transform _label;
	private Renderer _labelRenderer;
	public Renderer LabelRenderer
	{
		get
		{
			if (_labelRenderer == null)
			{
				if (_label == null)
				{
					_label = transform.Find("Generic_Label");
				}

				if (_label == null)
				{
					return null;
				}

				_labelRenderer = _label.GetComponent<Renderer>();
				if (_labelRenderer)
				{
					return _labelRenderer;
				}
				else
				{
					return null;
				}
			}
			else
			{
				return _labelRenderer;
			}
		}
	}

	private IEnumerator Start()
	{
		// Wait for GameSystem to be defined
		GameSystem gameSystem = GetComponent<GameSystem>();
		while (true)
		{
			if (gameSystem)
			{
				title = gameSystem.systemName;
			}

			// Polls once per frame, so a missing GameSystem keeps this loop waiting.
			if (!string.IsNullOrEmpty(title) && title != "Generic")
			{
				break;
			}

			yield return null;
		}

		// Update socket
		foreach (Socket socket in GetComponentsInChildren<Socket>())
		{
			// Update controller sockets
			if (socket.socketType == Socket.SocketType.Controller &&
				socket.isFemale &&
				socket.typeData == "Generic")
			{
				socket.typeData = title;
				name = title + "(Generic)";
				break;
			}
		}

		foreach (CableSocket socket in GetComponentsInChildren<CableSocket>())
		{
			// Every system cable socket of controller or peripheral type takes the name, not just
			// the first.
			if (socket.isSystem)
			{
				if (socket.socketType == CableSocket.SocketType.Controller ||
					socket.socketType == CableSocket.SocketType.Peripheral)
				{
					// Update controller sockets
					socket.systemName = title;
				}
			}
		}

		LabelTextRendererManager.AddLabelRenderer("system: " + title, resolution, this);
		_label.gameObject.SetActive(true);
	}

	public void LoadLabel()
	{
		LabelTextRendererManager.LoadLabel(title, LabelRenderer, resolution, LabelTextRenderer.LabelType.GenericSystem);
	}
}
