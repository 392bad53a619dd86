// Stand-in for the SteamVR 1.x plugin's SteamVR_Events and SteamVR_Controller.Device (the OpenVR
// runtime is not on this machine): listeners are kept, but no runtime sends an event; a
// controller device reports nothing touched.
using System;
using Valve.VR;

public static class SteamVR_Events
{
	public class Event<T>
	{
		Action<T> m_Listeners;

		public void Listen (Action<T> action) { m_Listeners += action; }

		public void Remove (Action<T> action) { m_Listeners -= action; }
	}

	// Sent by the runtime when the app gains or loses input focus.
	public static Event<bool> InputFocus = new Event<bool>();
}

public class SteamVR_Controller
{
	public class Device
	{
		public bool GetTouch (EVRButtonId buttonId) { return false; }
	}
}
