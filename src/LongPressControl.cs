using System.Collections.Generic;
using MelreRa.InputManager;
using UnityEngine;

/// <summary>
/// Press-and-hold tracking for one owner's buttons over InputManager. Each script keeps its own
/// instance, so two scripts timing the same button never consume each other's Triggered or
/// Canceled. A press yields Begin on its first frame; once a timer is armed it ends in exactly one
/// of Triggered (held until the timer elapsed) or Canceled (released earlier). A press that no
/// timer was armed for ends with neither.
/// </summary>
public class LongPressControl
{
	/// <summary>
	/// The hold time used when the caller gives none.
	/// </summary>
	public const float DefaultSeconds = 0.5f;

	private class PressState
	{
		public int frame = -1;
		public bool began;
		public bool triggered;
		public bool canceled;
		public bool armed;
		public float deadline;
	}

	private readonly MonoBehaviour owner;
	private readonly Dictionary<Button, PressState> states = new Dictionary<Button, PressState>();

	public LongPressControl(MonoBehaviour owner)
	{
		this.owner = owner;
	}

	/// <summary>
	/// Answers one question about a button's press this frame (see LongPressMode). The seconds
	/// are used only by the modes that arm the timer.
	/// </summary>
	public bool GetLongPress(Button button, LongPressMode mode, float seconds = DefaultSeconds)
	{
		// A destroyed or disabled owner reads no input, like the owner's own Update would not run.
		if (owner == null || !owner.isActiveAndEnabled)
		{
			return false;
		}
		PressState state = GetState(button);
		switch (mode)
		{
			case LongPressMode.Begin:
				return state.began;
			case LongPressMode.StartTimer:
				if (!state.began && !InputManager.GetButton(button))
				{
					return false;
				}
				Arm(state, seconds);
				return true;
			case LongPressMode.BeginAndStartTimer:
				if (state.began)
				{
					Arm(state, seconds);
				}
				return state.began;
			case LongPressMode.Triggered:
				return state.triggered;
			case LongPressMode.Canceled:
				return state.canceled;
			default:
				return false;
		}
	}

	private static void Arm(PressState state, float seconds)
	{
		state.armed = true;
		state.deadline = Time.unscaledTime + seconds;
	}

	/// <summary>
	/// Works out the button's events once per frame, so every question asked in the same frame
	/// gets the same answer however often and in whatever order it is asked.
	/// </summary>
	private PressState GetState(Button button)
	{
		PressState state;
		if (!states.TryGetValue(button, out state))
		{
			state = new PressState();
			states.Add(button, state);
		}
		if (state.frame == Time.frameCount)
		{
			return state;
		}
		state.frame = Time.frameCount;
		state.began = InputManager.GetButtonDown(button);
		state.triggered = false;
		state.canceled = false;
		if (state.began)
		{
			// A new press drops the timer of an earlier one whose release was not seen.
			state.armed = false;
		}
		else if (state.armed)
		{
			bool held = InputManager.GetButton(button);
			bool released = InputManager.GetButtonUp(button);
			if (released || held)
			{
				// The button counts as held up to its release frame, so a timer that has elapsed by
				// then triggers rather than cancels.
				if (Time.unscaledTime >= state.deadline)
				{
					state.triggered = true;
					state.armed = false;
				}
				else if (released)
				{
					state.canceled = true;
					state.armed = false;
				}
			}
			else
			{
				// Released while nobody asked (the owner skipped its checks): the press ends
				// without an event.
				state.armed = false;
			}
		}
		return state;
	}
}
