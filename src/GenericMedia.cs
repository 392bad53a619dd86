/*
 * Waits until the medium's game reports a media title, then registers this object with
 * LabelTextRendererManager under a "medium: " key so the title can be drawn onto the child
 * "Generic_Label" renderer.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Updates the medium renderer's title label once the medium's game is defined.
/// </summary>
public class GenericMedia : MonoBehaviour, ILabelRenderer
{
	private int resolution = 512;
	private string title;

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
					// The label transform and renderer are looked up once and cached. Null is
					// returned while either is missing.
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
		var gameMedium = GetComponent<GameMedium>();

		while (true)
		{
			title = gameMedium?.game?.media;

			if (!string.IsNullOrEmpty(title))
			{
				break;
			}

			yield return null;
		}

		LabelTextRendererManager.AddLabelRenderer("medium: " + title, resolution, this);
		_label.gameObject.SetActive(true);
	}

	public void ResetLabel()
	{
		string newTitle = GetComponent<GameMedium>().game.media;
		// Acts only after Start has found a title, and re-registers only when the game's media
		// title has changed.
		if (!string.IsNullOrEmpty(title) && title != newTitle)
		{
			title = newTitle;
			LabelTextRendererManager.AddLabelRenderer("medium: " + title, resolution, this);
			_label.gameObject.SetActive(true);
		}
	}

	public void LoadLabel()
	{
		LabelTextRendererManager.LoadLabel(title, LabelRenderer, resolution, LabelTextRenderer.LabelType.GenericCart);
	}
}
