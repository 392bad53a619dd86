using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns every listed selectable on or off and dims its listed texts and images to 0.35 alpha when
/// off, keeping their RGB color.
/// </summary>
public class InteractableUIController : MonoBehaviour
{
	public void SetInteractable(bool interactable)
	{
		foreach (UnityEngine.UI.Selectable selectable in this.selectables)
		{
			selectable.interactable = interactable;
		}
		foreach (Text text in this.texts)
		{
			Color color = text.color;
			color.a = (interactable ? 1f : 0.35f);
			text.color = color;
		}
		foreach (Image image in this.images)
		{
			Color color = image.color;
			color.a = (interactable ? 1f : 0.35f);
			image.color = color;
		}
	}

	public List<UnityEngine.UI.Selectable> selectables = new List<UnityEngine.UI.Selectable>();

	public List<Text> texts = new List<Text>();

	public List<Image> images = new List<Image>();
}
