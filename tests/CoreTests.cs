using System.Globalization;
using System.Text;
using UnityEngine;
using Xunit;

namespace MelreRa.Tests
{
	public class CoreTests
	{
		// While a reflection probe renders, the emitters' lights are off; afterwards each light is
		// as its emitter last asked, even when that changed in between.
		[Fact]
		public void EmitterLightsAreOffForAProbeRenderAndRestoredAfter ()
		{
			using (new Game())
			{
				var flashlight = new GameObject("Flashlight", typeof(Mirror.NetworkIdentity), typeof(Light), typeof(Flashlight)).GetComponent<Flashlight>();
				Light light = flashlight.GetComponent<Light>();
				flashlight.SetLightEnabled(true);
				LightEmitter.SaveAndDisableLights();
				Assert.False(light.enabled);
				LightEmitter.RestoreLights();
				Assert.True(light.enabled);

				LightEmitter.SaveAndDisableLights();
				flashlight.SetLightEnabled(false);
				LightEmitter.RestoreLights();
				Assert.False(light.enabled);
			}
		}

		// The emulator's panning command is written with "." decimals whatever the culture.
		[Fact]
		public void PanningValuesAreWrittenWithPointDecimals ()
		{
			var culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var command = new StringBuilder("VRCMD PAN");
				command.Append(' ').Concat(0.5f, 5).Append(' ').Concat(-0.123456f, 5).Append(' ').Concat(1f, 0);
				Assert.Equal("VRCMD PAN 0.50000 -0.12346 1", new string(command.ToCharArray()));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		// A socket's tolerance and a held object's spin read the rotation between two poses in
		// degrees per axis, the shorter way round.
		[Fact]
		public void RotationDeltaIsInDegreesTheShorterWayRound ()
		{
			Vector3 delta = Utils.RotationDelta(Quaternion.Euler(0f, 10f, 0f), Quaternion.Euler(0f, 40f, 0f));
			Assert.Equal(30f, delta.y, 3);
			delta = Utils.RotationDelta(Quaternion.identity, Quaternion.Euler(0f, 0f, 350f));
			Assert.Equal(-10f, delta.z, 3);
			Assert.Equal(-10f, Quaternion.Euler(350f, 0f, 0f).ToEulerAnglesLoop().x, 3);
		}
	}
}
