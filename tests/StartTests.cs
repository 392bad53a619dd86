using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MelreRa.Tests
{
	public class StartTests
	{
		// CoroutineManager runs routines for code without a MonoBehaviour; it is kept across a
		// scene load while the scene's objects are built again.
		[Fact]
		public void CoroutineManagerRunsAcrossFramesAndSceneLoads ()
		{
			using (new Game())
			{
				Assert.NotNull(InventoryDatabase.Instance);
				DatabasesContainer container = Object.FindObjectOfType<DatabasesContainer>();
				int steps = 0;
				CoroutineManager.Start(Count());
				IEnumerator Count ()
				{
					while (true)
					{
						steps++;
						yield return null;
					}
				}
				Game.Frames(3);
				Assert.Equal(4, steps);

				SceneManager.LoadScene(0);
				Game.Frames(2);
				Assert.True(container == null);
				Assert.NotNull(Object.FindObjectOfType<DatabasesContainer>());
				Assert.Equal(6, steps);
			}
		}
	}
}
