using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Story
{
	// Objects the story spawns, registers by id, copies and despawns.
	public class SpawnTests : StoryTest
	{
		[Fact]
		public void SpawnedObjectsAreRegisteredByIdCopiedAndDespawned()
		{
			// Only this prefab has a StoryAgent, which the area's storyAgents is checked for
			// below.
			GameObject ball = EngineHost.CreatePrefab(() => { var b = new GameObject("Ball"); b.AddComponent<StoryAgent>(); return b; });
			GameObject tobbinsBall = EngineHost.CreatePrefab(() => new GameObject("TobbinsBall"));
			GameObject[] options = { EngineHost.CreatePrefab(() => new GameObject("Kite")), EngineHost.CreatePrefab(() => new GameObject("Drum")) };
			Transform spot = null, shelf = null;
			GameObjectVariable ballVar = null, copyVar = null;
			IntStoryVariable which = null;
			SpawnStoryAction spawn = null, second = null;
			var a = BuildArea(3, s =>
			{
				spot = s.Actor("Spot").transform;
				spot.position = new Vector3(2f, 0f, 1f);
				shelf = s.Actor("Shelf").transform;
				ballVar = s.Actor("BallVar").AddComponent<GameObjectVariable>();
				copyVar = s.Actor("CopyVar").AddComponent<GameObjectVariable>();
				which = Var(s, "Which");

				spawn = s.Action<SpawnStoryAction>(0);
				spawn.spawnedID = "ball";
				spawn.spawnPrefab = ball;
				spawn.spawnTransform = spot;
				spawn.spawnScale = new Vector3(2f, 2f, 2f);
				spawn.objectVariable = ballVar;
				// The 0.5 s delay is the hidden span; the 0.6 s step below passes it.
				spawn.actionDelay = 0.5f;
				// A second spawn under the same id keeps the first registration; the Tobbins variant is picked.
				second = s.Action<SpawnStoryAction>(0);
				second.spawnedID = "ball";
				second.spawnPrefab = ball;
				// The player is Tobbins, so this typeString picks tobbinsBall.
				second.parameterPrefabs = new[] { new SpawnStoryAction.ParameterPrefab { typeString = "Tobbins", prefab = tobbinsBall } };
				var byIndex = s.Action<SpawnIndexStoryAction>(0);
				// Spawned when the action runs rather than on entering, using which's value at
				// that time.
				byIndex.spawnInInitialize = false;
				byIndex.spawnIndex = which;
				byIndex.spawnOptions = options;
				var character = s.Action<SpawnCharacterStoryAction>(0);
				character.spawnTransform = spot;
				// The name is one of the six characters in the prefab register. Those prefabs
				// carry StartOnGround, which the test expects gone from the spawned one.
				character.setCharNameAsStoryOther = true;

				var copy = s.Action<CopyStoryAction>(1);
				copy.copyObjectID = "ball";
				copy.spawnedID = "ball-copy";
				copy.parentTransform = shelf;
				copy.newPosition = true;
				copy.localPosition = Vector3.up;
				copy.newObjectVar = copyVar;
				// False keeps the original "ball" in place next to its copy.
				copy.despawn = false;

				var despawn = s.Action<DespawnStoryAction>(2);
				despawn.spawnActions = new[] { spawn };
				despawn.objectVariables = new[] { copyVar };
				despawn.waitForConditions = new StoryCondition[] { s.Condition<ContinueStoryCondition>(2) };
			});
			// Set before entering, so the index action reads 1 and spawns options[1], the Drum.
			which.value = 1;
			Enter(a);
			EngineHost.Step();

			// Spawned hidden on entering the area, shown when the action runs.
			var spawned = StoryActionArea.FindObject("ball");
			Assert.False(spawned.activeSelf);
			Assert.Contains(a.area.storyAgents, agent => agent.gameObject == spawned);
			Assert.Equal(new Vector3(2f, 0f, 1f), spawned.transform.position);
			Assert.Equal(new Vector3(2f, 2f, 2f), spawned.transform.localScale);
			EngineHost.StepSeconds(0.6f);
			Assert.True(spawned.activeSelf);
			Assert.Same(spawned, ballVar.Value);
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("TobbinsBall"));
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Drum"));

			// The spawned character is another one than the player's, named for the narration, and stays put.
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<StartOnGround>());
			Assert.Contains(DisplayTextStoryAction.OtherTextString, new[] { "Frawly", "Zafari", "Crysta", "Grimaldi", "Toozoid", "Rozberry" });

			// Stage 1 copied the ball onto the shelf.
			var copied = StoryActionArea.FindObject("ball-copy");
			Assert.Same(shelf, copied.transform.parent);
			Assert.Equal(Vector3.up, copied.transform.localPosition);
			Assert.Same(copied, copyVar.Value);

			// Stage 2 despawns both once the player continues.
			EngineHost.Step(10);
			areaControls.rightArrow.SimulateClick();
			EngineHost.Step(3);
			Assert.Null(StoryActionArea.FindObject("ball"));
			// Unity's == reports a destroyed object as null, even though the C# reference is still
			// held.
			Assert.True(spawned == null);
			Assert.True(copied == null);
			Assert.Null(copyVar.Value);
			Assert.True(a.area.AreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}
	}
}
