using MelreRa.InputManager;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace MelreRa.Tests
{
	// Inside MelreRa.*, the bare name would be the namespace MelreRa.InputManager.
	using InputManager = MelreRa.InputManager.InputManager;

	public class InputTests
	{
		class Owner : MonoBehaviour
		{
		}

		// Space alone engages a system; with Ctrl held it disengages instead, and the down and up
		// edges are true for one frame only.
		[Fact]
		public void SpaceEngagesAndCtrlSpaceDisengages ()
		{
			using (new Game())
			{
				try
				{
					InputState.SetKey(KeyCode.Space, true);
					Game.Frames(1);
					Assert.True(InputManager.GetButtonDown(Button.EngageSystem));
					Assert.False(InputManager.GetButton(Button.DisengageSystem));
					Game.Frames(1);
					Assert.False(InputManager.GetButtonDown(Button.EngageSystem));
					Assert.True(InputManager.GetButton(Button.EngageSystem));
					InputState.SetKey(KeyCode.LeftControl, true);
					Game.Frames(1);
					Assert.False(InputManager.GetButton(Button.EngageSystem));
					Assert.True(InputManager.GetButton(Button.DisengageSystem));
					InputState.SetKey(KeyCode.LeftControl, false);
					InputState.SetKey(KeyCode.Space, false);
					Game.Frames(1);
					Assert.True(InputManager.GetButtonUp(Button.EngageSystem));
					Assert.False(InputManager.GetButton(Button.EngageSystem));
				}
				finally
				{
					InputState.SetKey(KeyCode.Space, false);
					InputState.SetKey(KeyCode.LeftControl, false);
				}
			}
		}

		// A press with an armed timer ends in exactly one of Canceled (released early) or Triggered
		// (held on, reported once); a press without a timer ends in neither.
		[Fact]
		public void LongPressCancelsOrTriggersOnce ()
		{
			using (new Game())
			{
				var control = new LongPressControl(new GameObject("owner").AddComponent<Owner>());
				try
				{
					InputState.SetKey(KeyCode.F, true);
					Game.Frames(1);
					Assert.True(control.GetLongPress(Button.ChangeCable, LongPressMode.BeginAndStartTimer, 60f));
					InputState.SetKey(KeyCode.F, false);
					Game.Frames(1);
					Assert.True(control.GetLongPress(Button.ChangeCable, LongPressMode.Canceled));
					Assert.False(control.GetLongPress(Button.ChangeCable, LongPressMode.Triggered));

					InputState.SetKey(KeyCode.F, true);
					Game.Frames(1);
					Assert.True(control.GetLongPress(Button.ChangeCable, LongPressMode.Begin));
					Assert.True(control.GetLongPress(Button.ChangeCable, LongPressMode.StartTimer, 0.05f));
					int triggered = 0;
					float end = Time.unscaledTime + 0.3f;
					while (Time.unscaledTime < end)
					{
						System.Threading.Thread.Sleep(5);
						Game.Frames(1);
						if (control.GetLongPress(Button.ChangeCable, LongPressMode.Triggered)) triggered++;
					}
					Assert.Equal(1, triggered);
					InputState.SetKey(KeyCode.F, false);
					Game.Frames(1);
					Assert.False(control.GetLongPress(Button.ChangeCable, LongPressMode.Canceled));

					InputState.SetKey(KeyCode.F, true);
					Game.Frames(1);
					Assert.True(control.GetLongPress(Button.ChangeCable, LongPressMode.Begin));
					InputState.SetKey(KeyCode.F, false);
					Game.Frames(1);
					Assert.False(control.GetLongPress(Button.ChangeCable, LongPressMode.Canceled));
				}
				finally
				{
					InputState.SetKey(KeyCode.F, false);
				}
			}
		}
	}
}
