/*
 * Extends InputField so that a click places the caret at the clicked character, and a second click
 * within 0.4 s selects all the text. The selection is recorded in LateUpdate while focused, so
 * that InputText and Backspace can edit at that position from outside. A pending selection is
 * applied one frame later through justSelected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputFieldSelectable : InputField
{
	public override void OnPointerDown(PointerEventData eventData)
	{
		// This is read before the base call, because that call may scroll the visible text and
		// change m_DrawStart.
		int drawStart = this.m_DrawStart;
		base.OnPointerDown(eventData);
		if (Time.realtimeSinceStartup - this.lastSelectedTime < 0.4f)
		{
			this.selectionStart = 0;
			this.selectionEnd = base.text.Length;
			// Resetting the time makes a third quick click count as a single click again.
			this.lastSelectedTime = -1f;
		}
		else
		{
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(this.textComponent.rectTransform, eventData.position, eventData.pressEventCamera, out localPoint);
			this.selectionStart = base.GetCharacterIndexFromPosition(localPoint) + drawStart;
			this.selectionEnd = this.selectionStart;
			this.lastSelectedTime = Time.realtimeSinceStartup;
		}
		this.justSelected = true;
	}

	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);
		if (!(eventData is PointerEventData))
		{
			// A selection that is not made by a pointer restores the last recorded selection.
			this.selectionStart = this.lastSelectionStart;
			this.selectionEnd = this.lastSelectionEnd;
		}
		this.justSelected = true;
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		if (this.justSelected)
		{
			// The pending selection is applied after the base update, which would otherwise
			// replace it.
			base.selectionAnchorPosition = this.selectionStart;
			base.selectionFocusPosition = this.selectionEnd;
			base.ForceLabelUpdate();
			this.justSelected = false;
		}
		if (base.isFocused)
		{
			this.lastSelectionStart = base.selectionAnchorPosition;
			this.lastSelectionEnd = base.selectionFocusPosition;
		}
	}

	public void InputText(string newText)
	{
		// The anchor can lie after the focus, so both ends are ordered first.
		int start = Mathf.Min(this.lastSelectionStart, this.lastSelectionEnd);
		int end = Mathf.Max(this.lastSelectionStart, this.lastSelectionEnd);
		this.lastSelectionStart = start;
		this.lastSelectionEnd = end;
		if (base.text.Length > 0)
		{
			// This replaces the selected range; for example, "hello" with 1..3 selected and "X"
			// entered gives "hXlo" with the caret at 2.
			base.text = base.text.Substring(0, this.lastSelectionStart) + newText + base.text.Substring(this.lastSelectionEnd, base.text.Length - this.lastSelectionEnd);
		}
		else
		{
			base.text = newText;
		}
		this.justSelected = true;
		this.lastSelectionStart += newText.Length;
		this.lastSelectionEnd = this.lastSelectionStart;
	}

	public void Backspace()
	{
		if (this.lastSelectionEnd != this.lastSelectionStart)
		{
			this.InputText("");
			return;
		}
		if (base.text.Length > 0 && this.lastSelectionStart > 0)
		{
			// This removes the character before the caret; for example, "abc" with the caret at 2
			// becomes "ac" with the caret at 1.
			base.text = base.text.Substring(0, this.lastSelectionStart - 1) + base.text.Substring(this.lastSelectionEnd, base.text.Length - this.lastSelectionEnd);
			this.justSelected = true;
			this.lastSelectionStart--;
			this.lastSelectionEnd = this.lastSelectionStart;
		}
	}

	private bool justSelected;

	private int selectionStart;

	private int selectionEnd;

	private int lastSelectionStart;

	private int lastSelectionEnd;

	private float lastSelectedTime = -1f;
}
