using System.Linq;
using RenvoVex;
using UnityEngine;
using Xunit;

namespace Tests.Player
{
	// PlayerManager: characters spawned and selected from toy scans, the registry of spawned
	// characters, the camera target and the walk-in of a spawned character.
	public class PlayerManagerTests : PlayerTest
	{
		[Fact]
		public void FirstScanSpawnsTheCharacterAtASpawnPointWearingTheToy()
		{
			Transform point = null;
			PlayerTransitionArea start = null;
			BuildWorld(() =>
			{
				// Entering the starting area on the first spawn reaches these systems.
				AddAreaSystems();
				point = new GameObject("Spawn point").transform;
				point.position = new Vector3(5f, 0f, 2f);
				point.rotation = Quaternion.Euler(0f, 90f, 0f);
				// With a single spawn point, the first scan must take both its position and its 90
				// degree rotation.
				manager.PlayerSpawnPoints = new[] { point };
				start = new GameObject("Start area").AddComponent<PlayerTransitionArea>();
				start.areaID = new ActionAreaID();
				manager.StartingArea = start;
			});

			FarmPlayer player = Scan(Toys.ToyType.Tobbins, MakeToyPrefab("Tobbins"));

			Assert.Equal(point.position, player.transform.position);
			Assert.Equal(90f, player.transform.eulerAngles.y, 1);
			GameObject model = player.avatar.current;
			// The toy prefab is instantiated as the model, hence the (Clone) name.
			Assert.Equal("Tobbins(Clone)", model.name);
			Assert.Same(player.transform, model.transform.parent);
			Assert.Same(model.GetComponent<PlayerAnimationControl>(), player.animationController);
			Assert.Same(player, PlayerOwner.currentActivePlayer);
			Assert.Equal(Toys.ToyType.Tobbins, manager.GetCurrentActiveCharacter().characterType);
			Assert.Single(manager.spawnedPlayers);
			Assert.Same(start, Map.CurrentArea);
			Assert.IsType<PlayerStateFree>(player.stateMachine.state);
			NoExceptions();
		}

		[Fact]
		public void ScanningAnotherCharacterPutsTheFirstOnAIAndScanningItAgainBringsItBack()
		{
			BuildWorld();
			GameObject tobbinsToy = MakeToyPrefab("Tobbins");
			FarmPlayer tobbins = Scan(Toys.ToyType.Tobbins, tobbinsToy);
			FarmPlayer sofia = Scan(Toys.ToyType.Sofia, MakeToyPrefab("Sofia"));
			// One more frame for the first character to be switched to AI.
			EngineHost.Step();

			Assert.NotSame(tobbins, sofia);
			Assert.Same(sofia, PlayerOwner.currentActivePlayer);
			Assert.IsType<PlayerStateAI>(tobbins.stateMachine.state);
			// Its tap layer is paused so taps reach only the active character.
			Assert.True(tobbins.GetComponent<TapLayer>().paused);

			// A tap now moves only the character the child plays with.
			Vector3 target = new Vector3(-4f, 0f, 4f);
			TapAt(target);
			EngineHost.StepSeconds(3f);
			Assert.True(Flat(sofia.transform.position, target) < 0.3f);
			Assert.True(Flat(tobbins.transform.position, Vector3.zero) < 0.01f);

			// Rescanning a spawned type returns the same character; the count below stays 2.
			Assert.Same(tobbins, Scan(Toys.ToyType.Tobbins, tobbinsToy));
			EngineHost.Step();
			Assert.Equal(2, manager.spawnedPlayers.Count);
			Assert.Same(tobbins, PlayerOwner.currentActivePlayer);
			Assert.IsType<PlayerStateFree>(tobbins.stateMachine.state);
			Assert.False(tobbins.GetComponent<TapLayer>().paused);
			Assert.IsType<PlayerStateAI>(sofia.stateMachine.state);
			Assert.True(sofia.GetComponent<TapLayer>().paused);

			TapAt(target);
			EngineHost.StepSeconds(3f);
			Assert.True(Flat(tobbins.transform.position, target) < 0.3f);
			NoExceptions();
		}

		[Fact]
		public void RegistryKeepsTheActiveCharacterAndSetsTheCameraTarget()
		{
			ToySpawnManager spawner = null;
			BuildWorld(() => spawner = new GameObject("Toy spawner").AddComponent<ToySpawnManager>());
			// Two frames pass before the manager has found the spawner.
			EngineHost.Step(2);
			// The manager registers itself with the toy spawner once that is up.
			Assert.Same(manager, spawner.PlayerManager);

			GameObject first = new GameObject("First character");
			GameObject second = new GameObject("Second character");
			second.transform.position = new Vector3(10f, 0f, 0f);
			// Registered by hand with plain objects that have no FarmPlayer. The camera follows
			// the newest one.
			manager.OnCharacterToySpawned(Toys.ToyType.Tobbins, first);
			Assert.Same(first.transform, manager.FarmCamera.Targets.Single().target);
			manager.OnCharacterToySpawned(Toys.ToyType.Sofia, second);
			Assert.Same(second, manager.GetCurrentActiveCharacter().characterObject);
			Assert.Same(second.transform, manager.FarmCamera.Targets.Single().target);

			// Nearest by distance: x 4 is 4 from first and 6 from second. x 6 is the other way
			// round.
			Assert.Same(first, manager.GetClosestCharacter(new Vector3(4f, 0f, 0f)).characterObject);
			Assert.Same(second, manager.GetClosestCharacter(new Vector3(6f, 0f, 0f)).characterObject);

			manager.SetCurrentActiveCharacter(Toys.ToyType.Tobbins);
			Assert.Same(first, manager.GetCurrentActiveCharacter().characterObject);
			// Brug was never spawned. Selecting it leaves no active character rather than keeping
			// Tobbins.
			manager.SetCurrentActiveCharacter(Toys.ToyType.Brug);
			Assert.Null(manager.GetCurrentActiveCharacter());
		}

		[Fact]
		public void SpawnedCharacterWalksInAndThenMovesFreely()
		{
			Transform spawn = null;
			BuildWorld(() =>
			{
				spawn = new GameObject("Spawn room").transform;
				spawn.position = new Vector3(-3f, 0f, 6f);
			});

			// The given spawn transform places the character there, and the camera takes it as its
			// only target.
			FarmPlayer player = Scan(Toys.ToyType.Tobbins, MakeToyPrefab("Tobbins"), spawn);
			Assert.Equal(spawn.position, player.transform.position);
			Assert.Same(player.transform, farmCamera.Targets.Single().target);
			Assert.True(EngineHost.StepUntil(() => player.stateMachine.state is FarmPlayerFree, 1f));

			Vector3 inside = new Vector3(2f, 0f, 2f);
			// Walks the character from the spawn to this point in the spawning state, then hands
			// it back to free movement.
			player.PlayerSpawned(inside);
			EngineHost.Step(2);
			Assert.IsType<PlayerStateSpawning>(player.stateMachine.state);
			EngineHost.StepSeconds(0.5f);
			Assert.True(AnimatorOf(player).GetBool("run"));
			Assert.True(EngineHost.StepUntil(() => player.stateMachine.state is FarmPlayerFree, 5f));
			Assert.True(Flat(player.transform.position, inside) < 0.2f);
			EngineHost.Step();
			Assert.False(AnimatorOf(player).GetBool("run"));
			NoExceptions();
		}
	}
}
