using System.Linq;
using UnityEngine;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// The party island scene: a walk trail, one group of goats with its feeding point and states, the
	// letter prompt, the Nemie prefabs and icons, the despawn jet, and a start area to go back to.
	public sealed class PartyIsland
	{
		public Farm farm;
		public PartyActionArea party;
		public StartActionArea start;
		public PartyAnimalGroup group;
		public GameObject goatPrefab, carrot;
		public WordPromptStoryAction prompt;
		public NemieDespawnJet jet;
		/// <summary>
		/// Each island gets its own clips, so Heard checks do not see another test's sounds.
		/// </summary>
		public AudioClip correct = Clip("yes"), incorrect = Clip("no"), munch = Clip("munch");

		public static PartyIsland Build(int goats)
		{
			var p = new PartyIsland();
			// The map knows only the start area, so a teleport back from anywhere else finds no
			// target.
			p.farm = Farm.Build(f => f.map.areas = new[] { new Map.Area { areaID = "book-start", areaKey = "start", areaName = "Beach" } });
			var f0 = p.farm;
			p.start = f0.Area<StartActionArea>("Beach", "book-start", "start");
			// The beach spot sits 30 units from the party arrival point at the origin.
			p.start.playerMoveTransform = p.start.playerLookTransform = p.start.cameraControlPoint = p.start.CameraTarget = Go("BeachSpot", null, new Vector3(0f, 0f, -30f)).transform;
			f0.map.areas[0].teleportArea = p.start;

			p.carrot = Prefab("Carrot");
			p.goatPrefab = Prefab("Goat", go =>
			{
				go.AddComponent<UnityEngine.AI.NavMeshAgent>();
				go.AddComponent<PathFinder>().groundLayers = 0;
				NewAnimator(go);
				go.AddComponent<AudioSource>();
				go.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1.5f, 1.5f);
				go.AddComponent<PartyIslandAnimal>();
				var happy = go.AddComponent<PartyAnimalHappyState>();
				// Equal bounds of 1000 s keep the happy state from ending on its own during a
				// test.
				happy.minActiveTime = happy.maxActiveTime = 1000f;
				happy.nextStateID = "Happy";
				go.AddComponent<PartyAnimalHungryState>();
				go.AddComponent<PartyAnimalPromptState>();
				var feeding = go.AddComponent<PartyAnimalFeedingState>();
				feeding.foodGameObject = p.carrot;
				feeding.foodSpawnType = PartyAnimalFeedingState.FoodType.PlayerThrowOnGround;
				// The carrot lands one unit in front of the goat, and the feeding test checks
				// exactly TransformPoint(0,0,1).
				feeding.spawnOnGroundRelativeOffset = new Vector3(0f, 0f, 1f);
				feeding.eatingAnimationBool = "eating";
				feeding.eatingSound = p.munch;
				feeding.playerGiveFoodRootTransform = "hand";
				var skins = go.AddComponent<PartyAnimalMaterials>();
				// The skins are offered in the order white, brown, black. Two goats get white and
				// brown, and a third gets black.
				skins.choices = new[] { "white", "brown", "black" }.Select(c => new PartyAnimalMaterials.Entry { materials = new[] { Mat(c) } }).ToArray();
				// A disabled renderer. The tests expect it to be left with no material.
				var hidden = new GameObject("Horns").AddComponent<SkinnedMeshRenderer>();
				hidden.enabled = false;
				hidden.transform.parent = go.transform;
				new GameObject("Body").AddComponent<SkinnedMeshRenderer>().transform.parent = go.transform;
			});

			EngineHost.BuildScene(() =>
			{
				var nemie = Prefab("Nemie", go => { go.tag = "Nemie"; go.AddComponent<SphereCollider>(); go.AddComponent<Rigidbody>(); go.AddComponent<Nemie>(); });
				var icons = new[] { "Party-Icon-Blue", "Party-Icon-Green" }.Select(name => Prefab(name, go =>
				{
					var locator = go.AddComponent<ObjectGUILocator>();
					var button = new GameObject("Button").AddComponent<Button>();
					button.noNormalState = true;
					button.transform.parent = go.transform;
					locator.disableGUIObject = button;
					new GameObject("icon").AddComponent<SpriteRenderer>().transform.parent = button.transform;
				}));
				// Range('A', 26) yields 65 to 90, giving prefabs Nemie-A to Nemie-Z.
				var letters = Enumerable.Range('A', 26).Select(c => Prefab("Nemie-" + (char)c));
				Make<PrefabRegister>("Prefabs").prefabs = new[] { nemie }.Concat(icons).Concat(letters).ToArray();

				p.party = Make<PartyActionArea>("Party");
				p.party.areaID = new ActionAreaID { key = "party" };
				p.party.playerPoint = Go("Arrival", null, Vector3.zero).transform;
				p.party.cameraPoint = Go("PartyCamera", null, new Vector3(0f, 4f, -8f)).transform;
				p.party.cameraLookAt = Go("PartyLook", null, new Vector3(0f, 1f, 0f)).transform;
				Set(p.party, "cameraRail", new[] { Go("Rail0", null, new Vector3(-6f, 4f, -8f)).transform, Go("Rail1", null, new Vector3(6f, 4f, -8f)).transform });
				p.party.overrideMusicVolume = true;
				p.party.musicVolume = 0.5f;
				Set(p.party, "correctNemiePromptSound", p.correct);
				Set(p.party, "incorrectNemiePromptSound", p.incorrect);
				p.party.nemieSpawnPoints = new[] { p.party.transform };

				var trail = Make<WalkTrail>("Trail");
				// Two tracks, x -6 to 0 and x 0 to 6. enterIndex 1 starts the player at x 0, the
				// arrival point.
				trail.tracks = new[] { -6f, 0f }.Select(x =>
				{
					var track = Make<Track>("Trail" + x, trail.transform);
					track.path = new[] { Go("a", track.transform, new Vector3(x, 0f, 0f)).transform, Go("b", track.transform, new Vector3(x + 6f, 0f, 0f)).transform };
					return new WalkTrail.TrackEntry { moveTrack = track };
				}).ToArray();
				trail.enterIndex = 1;
				trail.useCameraTracks = false;
				p.party.walkTrail = trail;

				p.party.wordPromptAction = p.prompt = Make<WordPromptStoryAction>("WordPrompt", p.party.transform);
				p.prompt.endWithTextAudio = false;

				p.party.nemieJet = p.jet = Hidden<NemieDespawnJet>("Jet", null);
				p.jet.trackFollower = p.jet.gameObject.AddComponent<TrackFollower>();
				p.jet.trackFollower.speed = 20f;
				p.jet.jetController = p.jet.gameObject.AddComponent<JetController>();
				p.jet.jetController.jetAnimator = NewAnimator(p.jet.gameObject);
				foreach (var name in new[] { "enterTrack", "exitTrack" })
				{
					var track = Make<Track>(name);
					// Both jet tracks run from (0,20,0) to (0,3,5).
					track.path = new[] { Go("a", track.transform, new Vector3(0f, 20f, 0f)).transform, Go("b", track.transform, new Vector3(0f, 3f, 5f)).transform };
					Set(p.jet, name, track);
				}

				p.group = Make<PartyAnimalGroup>("Goats", null, new Vector3(-4f, 0f, 8f));
				foreach (var state in new[] { typeof(PartyGroupHappyState), typeof(PartyGroupHungryState), typeof(PartyGroupBusyState) })
					Go(state.Name, p.group.transform, p.group.transform.position).AddComponent(state);
				var spots = Go("SpawnPoints", p.group.transform, p.group.transform.position);
				// Three spots at x -6, -4 and -2, z 9. A fourth goat finds no free spot.
				for (int i = 0; i < 3; i++) Go("Spot" + i, spots.transform, new Vector3(-6f + 2f * i, 0f, 9f));
				var trough = Go("Trough", null, new Vector3(-4f, 0f, 4f));
				// The trough faces a yaw of 180°, and a goat waiting there is expected to turn the
				// same way.
				trough.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
				Set(p.group, "spawnPointsRoot", spots.transform);
				Set(p.group, "feedingPoints", new[] { trough.transform });
				Set(p.group, "feedingCameraPoint", Go("FeedCamera", null, new Vector3(-4f, 3f, -2f)).transform);
				p.party.animalGroups = new[] { p.group };
				// The reward has no spawn points of its own, so its goats are placed through the
				// group.
				p.party.unlockableRewards = new[] { new PartyActionArea.UnlockableReward { id = "goat", prefab = p.goatPrefab, spawnPoints = new Transform[0], groupSpawnParent = p.group } };
			});
			// The goats argument sets how many goats are unlocked, up to five.
			f0.unlockables.unlockableItems.Add(new Unlockables.Unlockable { nameID = "goat", unlockedCount = goats, maxCount = 5 });
			Farm.Chain(p.start, p.party);
			EngineHost.Step();
			return p;
		}

		public PartyIslandAnimal[] Goats { get { return group.GetComponentsInChildren<PartyIslandAnimal>(); } }

		// Arrives by teleport, as from the map, with the start area as the last one left.
		public void Arrive()
		{
			// Recording the start as left by MoveNext makes leaving the party return there.
			farm.map.SetLastArea(start, Map.LeaveType.MoveNext, false);
			party.EnterArea(true);
			EngineHost.Step(2);
		}

		public static void Scan(Toys.ToyType disc) { Toys.ToyEventManager.SimulateScan(disc); }
	}
}
