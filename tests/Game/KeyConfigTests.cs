/*
 * Checks that Game.TestKeyHeld follows KeyConfig's static bindings: after Init, holding R reads as
 * ZoomIn2, and after SetKey only Z does. Init runs again in finally so later tests start from its
 * bindings.
 */
using Dyson;
using SdlDotNet.Input;
using Xunit;

namespace Tests.Game
{
	[Collection("Game")]
	public class KeyConfigTests
	{
		// The camera asks Game.TestKeyHeld for its commands, which reads the key bound to each
		[Fact]
		public void TheCommandsFollowTheirKeyBindings()
		{
			using (GameSeam seam = new GameSeam())
			{
				try
				{
					KeyConfig.Init();
					seam.HoldKeys(Key.R);
					Assert.True(seam.Game.TestKeyHeld(KeyConfig.Keys.ZoomIn2));
					Assert.False(seam.Game.TestKeyHeld(KeyConfig.Keys.ZoomOut2));

					KeyConfig.SetKey(KeyConfig.Keys.ZoomIn2, Key.Z);
					// R is still held here.
					Assert.False(seam.Game.TestKeyHeld(KeyConfig.Keys.ZoomIn2));
					seam.HoldKeys(Key.Z);
					Assert.True(seam.Game.TestKeyHeld(KeyConfig.Keys.ZoomIn2));
					Assert.Equal(Key.Z, KeyConfig.GetKey(KeyConfig.Keys.ZoomIn2));
				}
				finally
				{
					KeyConfig.Init();
				}
			}
		}
	}
}
