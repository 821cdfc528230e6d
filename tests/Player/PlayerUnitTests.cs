using System;
using System.Linq;
using RenvoVex;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Tests.Player
{
	// The parts a character or actor carries besides its states: sounds and effects, emote icon,
	// shadow, dragging, falling to the ground, the animal mover and the run-speed test scene.
	public class PlayerUnitTests : PlayerTest
	{
		/// <summary>
		/// Builds a model with an Animator on an empty controller and a PlayerAnimationControl
		/// wired to that same Animator, so both the animation parameters and the triggers can be
		/// read back.
		/// </summary>
		private static GameObject Model(string name, Vector3 position)
		{
			GameObject model = new GameObject(name);
			model.transform.position = position;
			Animator animator = model.AddComponent<Animator>();
			animator.runtimeAnimatorController = new RuntimeAnimatorController();
			model.AddComponent<PlayerAnimationControl>().animator = animator;
			return model;
		}

		private static float Degrees(Vector3 a, Vector3 b)
		{
			// The dot product of two unit vectors can come out a hair beyond ±1 through rounding,
			// and Acos would then return NaN; the clamp keeps the angle at 0 or 180 instead.
			return (float)(Math.Acos(Mathf.Clamp(Vector3.Dot(a.normalized, b.normalized), -1f, 1f)) * 180.0 / Math.PI);
		}

		/// <summary>
		/// Counts by name across the whole scene, so instantiated prefabs are matched by their
		/// "(Clone)" suffix.
		/// </summary>
		private static int Count(string name)
		{
			return UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name);
		}

		[Fact]
		public void NemieBumpPlaysACollideSoundAndAnEmote()
		{
			PlayerSounds sounds = null;
			BuildWorld(() =>
			{
				GameObject model = Model("Tobbins", new Vector3(2f, 0f, 0f));
				sounds = model.AddComponent<PlayerSounds>();
				sounds.nemieCollideSounds = new[] { Clip("oof") };
				sounds.nemieCollideEmotes = new[] { EmoteIDs.JumpingLow };
			});
			// The spy goes on before the bump so it sees the trigger fired during the following
			// step.
			TriggerSpy spy = TriggerSpy.Watch(sounds.GetComponent<Animator>(), "jumpinglow");

			sounds.OnNemieCollision(null, Vector3.one);
			EngineHost.Step();

			AudioSource oof = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(a => a.isPlaying && a.clip.name == "oof");
			// The sound plays at the model's own position, not at the collision point given as
			// Vector3.one.
			Assert.Equal(new Vector3(2f, 0f, 0f), oof.transform.position);
			Assert.Equal(new[] { "jumpinglow" }, spy.seen);
		}

		[Fact]
		public void StepsAndLandingsPlayTheEffectsOfTheGroundUnderfoot()
		{
			UnitWalkEvents walk = null;
			GroundTracker tracker = null;
			GameObject grassPuff = EngineHost.CreatePrefab(() => new GameObject("Grass puff"));
			GameObject dirtPuff = EngineHost.CreatePrefab(() => new GameObject("Dirt puff"));
			GameObject thump = EngineHost.CreatePrefab(() => new GameObject("Thump"));
			BuildWorld(() =>
			{
				// The meadow's top face sits at 0.1 (−0.5 + 1.2 / 2), just above the unit's feet
				// at 0, and spans x 8 to 12.
				GameObject grass = Box("Meadow", new Vector3(10f, -0.5f, 0f), new Vector3(4f, 1.2f, 4f));
				grass.tag = "Grass";
				GameObject unit = new GameObject("Unit");
				unit.transform.position = new Vector3(10f, 0f, 0f);
				tracker = unit.AddComponent<GroundTracker>();
				GameObject model = Model("Model", unit.transform.position);
				model.transform.parent = unit.transform;
				walk = model.AddComponent<UnitWalkEvents>();
				walk.walkAudio = model.AddComponent<AudioSource>();
				walk.groundTracker = tracker;
				walk.defaultGround = GroundTypes.Dirt;
				walk.feetTransforms = new Transform[2];
				for (int i = 0; i < 2; i++)
				{
					walk.feetTransforms[i] = new GameObject("Foot " + i).transform;
					walk.feetTransforms[i].parent = model.transform;
					walk.feetTransforms[i].localPosition = new Vector3(i == 0 ? 0.2f : -0.2f, 0f, 0f);
				}
				walk.walkEvents = new[]
				{
					new UnitWalkEvents.WalkEvents { groundType = GroundTypes.Grass, stepEffect = grassPuff, landEffect = thump,
						leftFootSounds = new[] { Clip("grass left") }, rightFootSounds = new[] { Clip("grass right") }, landingSounds = new[] { Clip("grass land") } },
					new UnitWalkEvents.WalkEvents { groundType = GroundTypes.Dirt, stepEffect = dirtPuff },
				};
			});
			// Gives the tracker time to sample the ground before any step event is sent.
			EngineHost.StepSeconds(0.2f);
			Assert.Equal(GroundTypes.Grass, tracker.GroundType);

			// One foot by index (1 is the second, a left foot), then both by mask (10 + 3).
			walk.SendMessage("OnWalkStep", new AnimationEvent { intParameter = 1 });
			Assert.Equal(1, Count("Grass puff(Clone)"));
			Transform puff = UnityEngine.Object.FindObjectsOfType<Transform>().Single(t => t.name == "Grass puff(Clone)");
			Assert.Equal(walk.feetTransforms[1].position, puff.position);
			Assert.True(walk.walkAudio.isPlaying);
			// Each step varies the pitch by up to 5% either way.
			Assert.InRange(walk.walkAudio.pitch, 0.95f, 1.05f);
			walk.SendMessage("OnWalkStep", new AnimationEvent { intParameter = 13 });
			Assert.Equal(3, Count("Grass puff(Clone)"));
			// 10 on its own carries no foot bits, so it is reported and nothing is spawned.
			walk.SendMessage("OnWalkStep", new AnimationEvent { intParameter = 10 });
			Assert.True(Logged("Received OnWalkStep event without any foot data!"));
			Assert.Equal(3, Count("Grass puff(Clone)"));
			walk.SendMessage("OnLand", new AnimationEvent());
			// Only the grass entry has a land effect; the dirt entry carries just a step puff.
			Assert.Equal(1, Count("Thump(Clone)"));

			// Off the typed ground the default ground's effects play.
			tracker.transform.position = new Vector3(-10f, 0f, 0f);
			EngineHost.StepSeconds(0.2f);
			Assert.Equal(GroundTypes.Unknown, tracker.GroundType);
			walk.SendMessage("OnWalkStep", new AnimationEvent { intParameter = 0 });
			Assert.Equal(1, Count("Dirt puff(Clone)"));
			Assert.Equal(3, Count("Grass puff(Clone)"));
		}

		[Fact]
		public void EnteringWaterSplashesAtTheSurfaceByTheSpeedOfTheFall()
		{
			// Far from other tests' places: water heights are kept per 10 m cell.
			Vector3 pond = new Vector3(3170f, 0f, 2830f);
			UnitWaterEvents unit = null;
			GameObject splash = EngineHost.CreatePrefab(() => new GameObject("Splash"));
			BuildWorld(() =>
			{
				// The pond's top face is at pond.y (−1 + 2 / 2), which is where the splash is
				// expected.
				Box("Pond", pond + new Vector3(0f, -1f, 0f), new Vector3(20f, 2f, 20f), LayerMask.NameToLayer("Water"));
				unit = new GameObject("Goat").AddComponent<UnitWaterEvents>();
				unit.transform.position = pond + new Vector3(0f, 2f, 0f);
				unit.waterSplashSounds = new[] { Clip("splash") };
				unit.waterSplashPrefab = splash;
			});
			EngineHost.Step();
			Assert.Equal(0, Count("Splash(Clone)"));

			// Falling at 7.5 m/s: half of the full volume, which is reached at 15 m/s.
			while (Count("Splash(Clone)") == 0 && unit.transform.position.y > -2f)
			{
				unit.transform.position += Vector3.down * 7.5f * EngineHost.FrameTime;
				EngineHost.Step();
			}
			Transform splashed = UnityEngine.Object.FindObjectsOfType<Transform>().Single(t => t.name == "Splash(Clone)");
			Assert.Equal(pond.y, splashed.position.y, 3);
			AudioSource sound = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(a => a.clip != null && a.clip.name == "splash");
			Assert.Equal(0.5f, sound.volume, 2);

			// Staying in the water splashes no more; leaving and coming back splashes again.
			EngineHost.Step(5);
			Assert.Equal(1, Count("Splash(Clone)"));
			// Lifting the unit clear of the water and then dropping it back counts as a fresh
			// entry.
			unit.transform.position = pond + new Vector3(0f, 2f, 0f);
			EngineHost.Step();
			unit.transform.position = pond;
			EngineHost.Step();
			Assert.Equal(2, Count("Splash(Clone)"));
		}

		[Fact]
		public void EmoteIconGrowsInShowsTheEmoteAndFadesOut()
		{
			CharacterEmote emote = null;
			RuntimeAnimatorController iconController = new RuntimeAnimatorController();
			GameObject icon = EngineHost.CreatePrefab(() =>
			{
				GameObject go = new GameObject("Emote icon");
				go.transform.position = new Vector3(0f, 2f, 0f);
				go.AddComponent<SpriteRenderer>();
				GameObject face = new GameObject("Face");
				face.transform.parent = go.transform;
				face.AddComponent<Animator>();
				return go;
			});
			BuildWorld(() =>
			{
				GameObject character = new GameObject("Big goat");
				character.transform.localScale = new Vector3(2f, 2f, 2f);
				emote = character.AddComponent<CharacterEmote>();
				emote.emoteIconPrefab = icon;
				emote.controller = iconController;
				emote.localIconOffset = new Vector3(0f, 1f, 0f);
			});

			emote.ActivateEmoteIcon();
			Transform shown = emote.transform.Find("Emote icon(Clone)");
			Assert.Equal(new Vector3(0f, 1.5f, 0f), shown.localPosition);
			Animator face = shown.GetComponentInChildren<Animator>();
			Assert.Same(iconController, face.runtimeAnimatorController);
			EngineHost.Step();
			// The icon starts small and grows over the following frames.
			Assert.True(shown.localScale.x < 0.5f);
			EngineHost.StepSeconds(1.5f);
			// Back to its own size in the world: half its local scale under the big goat.
			Assert.True(Vector3.Distance(shown.localScale, new Vector3(0.5f, 0.5f, 0.5f)) < 0.1f);
			Assert.Equal(1f, shown.GetComponent<SpriteRenderer>().color.a);

			TriggerSpy spy = TriggerSpy.Watch(face, "sleepy");
			emote.SetEmote(MCEmoteIDs.Sleepy);
			EngineHost.Step();
			Assert.Equal(new[] { "sleepy" }, spy.seen);

			// Deactivating fades the sprite over several frames and then only disables the icon;
			// it is removed only by DestroyEmoteIcon.
			emote.DeactivateEmoteIcon();
			EngineHost.Step(3);
			Assert.True(shown.GetComponent<SpriteRenderer>().color.a < 1f);
			EngineHost.StepSeconds(0.5f);
			Assert.False(shown.gameObject.activeSelf);
			emote.DestroyEmoteIcon();
			EngineHost.Step();
			Assert.Equal(0, Count("Emote icon(Clone)"));
		}

		[Fact]
		public void ShadowFollowsTheQualitySetting()
		{
			QualityManager quality = new QualityManager();
			try
			{
				GameObject blob = EngineHost.CreatePrefab(() =>
				{
					GameObject go = new GameObject("Blob");
					go.AddComponent<Projector>();
					return go;
				});
				GameObject character = null;
				BuildWorld(() =>
				{
					character = new GameObject("Goat");
					character.layer = PlayerLayer;
					character.AddComponent<CapsuleCollider>().radius = 0.6f;
					Shadow shadow = character.AddComponent<Shadow>();
					shadow.shadowPrefab = blob;
					shadow.extraSize = 0.1f;
					GameObject body = new GameObject("Body");
					body.transform.parent = character.transform;
					body.transform.localPosition = new Vector3(0.4f, 1f, 0f);
					body.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) };
					body.AddComponent<MeshRenderer>();
				});
				EngineHost.Step();
				Transform simple = character.transform.Find("Blob(Clone)");
				Projector projector = simple.GetComponent<Projector>();
				// 0.7 is the collider radius 0.6 plus the extra size 0.1.
				Assert.Equal(0.7f, projector.orthographicSize, 3);
				// The projector's ignore mask includes the player layer.
				Assert.NotEqual(0, projector.ignoreLayers & (1 << PlayerLayer));
				// The blob follows the body mesh's x offset of 0.4.
				Assert.Equal(0.4f, simple.localPosition.x, 3);
				Assert.Equal(0.3f, simple.localPosition.y, 3);
				Assert.True(simple.gameObject.activeSelf);

				// Out of the shadow distance from the camera, or below ground, it is hidden.
				character.transform.position = new Vector3(0f, 0f, 200f);
				EngineHost.Step();
				Assert.False(simple.gameObject.activeSelf);
				character.transform.position = new Vector3(0f, -1f, 0f);
				EngineHost.Step();
				Assert.False(simple.gameObject.activeSelf);
				character.transform.position = Vector3.zero;
				EngineHost.Step();
				Assert.True(simple.gameObject.activeSelf);

				// High quality: a realtime shadow under the character light, its camera switched
				// by the menu; without that light the simple shadow stays.
				quality.SetDeviceLevel(DeviceQualityLookup.QualityLevel.High);
				GameObject light = new GameObject("Systems");
				new GameObject("CharacterLight").transform.parent = light.transform;
				GameObject hero = new GameObject("Hero");
				Shadow heroShadow = hero.AddComponent<Shadow>();
				heroShadow.highQuality = true;
				heroShadow.shadowPrefab = blob;
				EngineHost.Step(2);
				// The realtime shadow is made under Systems/CharacterLight and named after its
				// target.
				Transform realtime = light.transform.Find("CharacterLight/Shadow(Hero)");
				Assert.Same(hero, realtime.GetComponent<CharacterShadow>().target);
				Camera shadowCamera = realtime.GetComponentInChildren<Camera>();
				heroShadow.DeactivateRealtime();
				Assert.False(shadowCamera.enabled);
				heroShadow.ActivateRealtime();
				Assert.True(shadowCamera.enabled);

				// Destroy only takes effect at the end of the frame, so a step is needed before
				// the next shadow looks for the light.
				UnityEngine.Object.Destroy(light);
				EngineHost.Step();
				Shadow lost = new GameObject("Lost").AddComponent<Shadow>();
				lost.highQuality = true;
				lost.shadowPrefab = blob;
				EngineHost.Step();
				Assert.True(Logged("Unable to find CharacterLight in scene! Unable to use high quality shadows."));
				Assert.NotNull(lost.transform.Find("Blob(Clone)"));

				// No shadow at all.
				quality.levels[0].shadowMode = QualityManager.ShadowMode.NO_SHADOW;
				quality.SetDeviceLevel(DeviceQualityLookup.QualityLevel.Low);
				Shadow none = new GameObject("Plain").AddComponent<Shadow>();
				none.shadowPrefab = blob;
				EngineHost.Step();
				// With no shadow mode the component disables itself and spawns no child.
				Assert.False(none.enabled);
				Assert.Equal(0, none.transform.childCount);
			}
			finally
			{
				// Sets the level back to Medium so a failure here does not leave other tests
				// running at High or Low.
				new QualityManager().SetDeviceLevel(DeviceQualityLookup.QualityLevel.Medium);
			}
		}

		[Fact]
		public void DraggedPlayerFliesWithTheTouchAndReturnsToItsStoryWalk()
		{
			PlayerMovementStoryAction action = null;
			BuildWorld(() =>
			{
				action = new GameObject("Walk").AddComponent<PlayerMovementStoryAction>();
				action.followTrack = MakeTrack("Path", new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 3f), new Vector3(0f, 0f, 6f));
				action.movementSpeed = 0.5f;
			});
			FarmPlayer player = Scan(Toys.ToyType.Tobbins, MakeToyPrefab("Tobbins"));
			DraggableActor drag = player.gameObject.AddComponent<DraggableActor>();
			EngineHost.Step();
			action.InitializeAction(false);
			action.ExecuteAction();
			EngineHost.StepSeconds(1f);
			Vector3 picked = player.transform.position;
			Assert.True(picked.z > 0.3f);

			Assert.True(drag.StartDrag(ScreenPoint(picked)));
			// A second StartDrag is refused while the first one is still held.
			Assert.False(drag.StartDrag(ScreenPoint(picked)));
			Assert.True(player.isDragged);
			Assert.True(AnimatorOf(player).GetBool("fly"));
			drag.UpdateDrag(ScreenPoint(picked + new Vector3(3f, 1f, 0f)));
			EngineHost.StepSeconds(1.5f);
			Vector3 held = player.transform.position;
			Assert.Equal(picked.x + 3f, held.x, 1);
			Assert.Equal(picked.z, held.z, 1);
			Assert.True(held.y > 0.5f);
			// It turns to the camera while held.
			Assert.True(Vector3.Dot(player.transform.forward, (camera.transform.position - held).normalized) > 0.95f);
			// Dragging does not change the state; the player stays in its track state throughout.
			Assert.Same(player.GetState<FarmPlayerTrack>(), player.stateMachine.state);

			drag.StopDrag();
			Assert.False(AnimatorOf(player).GetBool("fly"));
			// isDragged stays true after release while the player flies back to where it was
			// picked up.
			Assert.True(player.isDragged);
			EngineHost.StepSeconds(0.3f);
			Assert.True(Vector3.Distance(player.transform.position, picked) < Vector3.Distance(held, picked));
			Assert.True(EngineHost.StepUntil(() => !player.isDragged, 2f));
			Assert.True(Vector3.Distance(player.transform.position, picked) < 0.15f);
			Assert.True(player.GetComponent<TrackFollower>().enabled);
			Assert.True(EngineHost.StepUntil(() => action.IsActionDone(), 15f));
			NoExceptions();
		}

		[Fact]
		public void DroppedObjectFallsOntoTheGroundAndTiltsDownTheSlopeItFaces()
		{
			FallWithGravity crate = null, facingDown = null, facingAcross = null;
			BuildWorld(() =>
			{
				GameObject slope = Box("Slope", new Vector3(20f, 0f, 0f), new Vector3(10f, 1f, 10f));
				slope.transform.rotation = Quaternion.Euler(0f, 0f, 20f);
				crate = new GameObject("Crate").AddComponent<FallWithGravity>();
				crate.transform.position = new Vector3(-5f, 5f, 0f);
				crate.rotateWithGround = false;
				facingDown = new GameObject("Facing down").AddComponent<FallWithGravity>();
				facingDown.transform.position = new Vector3(20f, 4f, 0f);
				// A yaw of −90 turns forward to −x, which is the way the slope (rolled +20 about
				// z) descends.
				facingDown.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
				facingAcross = new GameObject("Facing across").AddComponent<FallWithGravity>();
				facingAcross.transform.position = new Vector3(20f, 4f, 2f);
			});
			// The component is destroyed once it lands, so the transform is kept to check where it
			// ended.
			Transform crateTransform = crate.transform;
			EngineHost.StepSeconds(0.5f);
			// Free fall from y 5 for 0.5 s drops ½ · 9.81 · 0.5² ≈ 1.23 m, ending near 3.77.
			Assert.InRange(crateTransform.position.y, 3.5f, 4.2f);
			Assert.True(EngineHost.StepUntil(() => crate == null, 2f));
			Assert.Equal(0f, crateTransform.position.y, 3);

			EngineHost.StepSeconds(2f);
			// The slope turns the one facing down it forward; the one facing across stays level.
			float tilt = Degrees(facingDown.transform.up, Vector3.up);
			Assert.InRange(tilt, 8f, 15f);
			Assert.Equal(0f, Degrees(facingAcross.transform.up, Vector3.up), 1);
			EngineHost.StepSeconds(1f);
			// The faller removes itself after settling on the slope as well.
			Assert.True(facingDown == null);
			NoExceptions();
		}

		[Fact]
		public void PlacedObjectSnapsToTheGroundOnceTheGroundIsLoaded()
		{
			StartOnGround rocket = null, tent = null;
			BuildWorld(() =>
			{
				rocket = new GameObject("Rocket").AddComponent<StartOnGround>();
				rocket.transform.position = new Vector3(1f, 2f, 1f);
				tent = new GameObject("Tent").AddComponent<StartOnGround>();
				tent.transform.position = new Vector3(60f, 2f, 0f);
			});
			// The tent's component is also destroyed once it snaps, so its transform is kept.
			Transform tentTransform = tent.transform;
			Assert.Equal(0f, rocket.transform.position.y, 3);
			Assert.True(rocket.GetComponent<StartOnGround>() == null);
			// Nothing is under x 60 yet, so the tent stays put and keeps waiting.
			Assert.Equal(2f, tentTransform.position.y);

			// A scene group with the ground there loads later.
			GameObject group = new GameObject("Group root");
			// Kept inactive while the ground is added, so the whole group appears in one
			// activation.
			group.SetActive(false);
			SceneGroup sceneGroup = group.AddComponent<SceneGroup>();
			// A unique group name keeps this group from clashing with groups made by other tests.
			SetSerialized(sceneGroup, "groupName", "camp " + Guid.NewGuid());
			SetSerialized(sceneGroup, "mappedObjects", new SceneGroup.TrackedObject[0]);
			Box("Camp ground", new Vector3(60f, 0.5f, 0f), new Vector3(10f, 1f, 10f)).transform.parent = group.transform;
			group.SetActive(true);
			EngineHost.Step(2);
			// The camp ground's top is 1 (0.5 + 1 / 2).
			Assert.Equal(1f, tentTransform.position.y, 3);
			Assert.True(tentTransform.GetComponent<StartOnGround>() == null);
			NoExceptions();
		}

		[Fact]
		public void AnimalMoverPicksItsAnimationBySpeedAndKeepsToTheGround()
		{
			PathFinder goat = null, lamb = null;
			Animator animator = null;
			PathFinder Mover(string name)
			{
				GameObject go = new GameObject(name);
				go.transform.position = new Vector3(0f, 0.5f, 0f);
				go.AddComponent<NavMeshAgent>();
				var mover = go.AddComponent<PathFinder>();
				// Listed fastest first; each entry needs at least its minSpeed.
				mover.animations = new[]
				{
					new PathFinder.Animation { paramBoolName = "run", additionalParamBoolName = "moving", minSpeed = 2f, baseAnimationVelocity = 4f },
					new PathFinder.Animation { paramBoolName = "walk", additionalParamBoolName = "moving", minSpeed = 0.3f, baseAnimationVelocity = 1f },
				};
				return mover;
			}
			BuildWorld(() =>
			{
				goat = Mover("Goat");
				lamb = Mover("Lamb");
				GameObject model = new GameObject("Model");
				model.transform.parent = goat.transform;
				animator = model.AddComponent<Animator>();
				animator.runtimeAnimatorController = new RuntimeAnimatorController();
			});
			EngineHost.Step();
			// Inactive until sent somewhere, but already coming down to the ground.
			Assert.True(goat.ShouldFindNewPath);
			// Started at 0.5 and is partway down to the ground after one step.
			Assert.InRange(goat.transform.position.y, 0.01f, 0.5f);

			goat.Speed = 3f;
			Assert.True(goat.SetDestination(new Vector3(8f, 0f, 0f)));
			Assert.False(goat.ShouldFindNewPath);
			EngineHost.Step(3);
			// The mover is still accelerating, so it is above 0.3 but not yet at 2.
			Assert.True(animator.GetBool("walk"));
			Assert.True(animator.GetBool("moving"));
			EngineHost.StepSeconds(1f);
			Assert.True(animator.GetBool("run"));
			Assert.False(animator.GetBool("walk"));
			// 3 m/s over the run clip's base velocity of 4 gives a play rate of 0.75.
			Assert.Equal(0.75f, animator.speed, 2);
			Assert.Equal(0f, goat.transform.position.y, 3);
			Assert.False(goat.IsStill);

			Assert.True(EngineHost.StepUntil(() => goat.ShouldFindNewPath, 5f));
			EngineHost.StepSeconds(1f);
			Assert.True(goat.IsStill);
			// About a second of standing still after arrival.
			Assert.InRange(goat.StillTime, 0.8f, 1.2f);

			goat.SetAsInactive();
			Assert.False(animator.GetBool("moving"));
			// Going inactive resets the play rate to 1 and clears the still time.
			Assert.Equal(1f, animator.speed);
			Assert.Equal(0f, goat.StillTime);

			// A mover with no Animator walks and stops the same way.
			lamb.SetDestination(new Vector3(8f, 0f, 0f));
			EngineHost.Step(3);
			lamb.SetAsInactive();
			Assert.True(lamb.ShouldFindNewPath);
			NoExceptions();
		}

		[Fact]
		public void RunSpeedTestSceneEasesTheSpeedIntoTheGroundAndTheAnimations()
		{
			RunSpeedTest test = null;
			Animator playerAnimator = null, unitAnimator = null;
			BuildWorld(() =>
			{
				test = new GameObject("Run speed test").AddComponent<RunSpeedTest>();
				TestScrollGround ground = new GameObject("Scrolling ground").AddComponent<TestScrollGround>();
				RunTestPlayer player = new GameObject("Test player").AddComponent<RunTestPlayer>();
				GameObject model = Model("Player model", Vector3.zero);
				model.transform.parent = player.transform;
				playerAnimator = model.GetComponent<Animator>();
				RunTestUnit unit = new GameObject("Test unit").AddComponent<RunTestUnit>();
				unitAnimator = unit.gameObject.AddComponent<Animator>();
				unitAnimator.runtimeAnimatorController = new RuntimeAnimatorController();
				AnimationSettings settings = unit.gameObject.AddComponent<AnimationSettings>();
				SetSerialized(settings, "animations", new[]
				{
					new AnimationSettings.Anim { animName = "walk", baseAnimationVelocity = 1f },
					new AnimationSettings.Anim { animName = "run", baseAnimationVelocity = 4f },
				});
				test.scrollingGround = new[] { ground };
				test.players = new[] { player };
				test.units = new[] { unit };
				test.runningSpeed = 3f;
			});
			TestScrollGround scroll = test.scrollingGround[0];

			EngineHost.Step(3);
			// Three frames in, the speed is still easing up toward 3.
			Assert.InRange(scroll.scrollSpeed, 0.01f, 1.5f);
			EngineHost.StepSeconds(6f);
			Assert.Equal(3f, scroll.scrollSpeed, 1);
			Assert.True(playerAnimator.GetBool("run"));
			Assert.True(unitAnimator.GetBool("run"));
			// 3 over the run animation's base velocity of 4 gives 0.75.
			Assert.Equal(0.75f, unitAnimator.speed, 2);

			// A tap a tenth along the 200-pixel speed slider in the screen's top-left corner: 1 of 0 to 10.
			EngineHost.Tap(new Vector2(20f, Screen.height - 10f));
			EngineHost.StepSeconds(6f);
			Assert.True(playerAnimator.GetBool("walk"));
			Assert.True(unitAnimator.GetBool("walk"));
			// At speed 1 the walk animation's base velocity of 1 gives a play rate of 1.
			Assert.Equal(1f, unitAnimator.speed, 1);

			test.runningSpeed = 0f;
			EngineHost.StepSeconds(6f);
			Assert.False(playerAnimator.GetBool("walk") || playerAnimator.GetBool("run"));
			Assert.False(unitAnimator.GetBool("walk") || unitAnimator.GetBool("run"));
			NoExceptions();
		}
	}
}
