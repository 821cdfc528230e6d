using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Core.GroupScenes;

namespace Tests.Core
{
	// Hears the scene groups come and go, as StartOnGround does.
	public class GroupListener : MonoBehaviour
	{
		public readonly List<string> heard = new List<string>();
		void Awake() { SceneGroup.AddListener(gameObject); }
		void OnLoadedSceneGroup(SceneGroup group) { heard.Add("loaded " + group.name); }
		void OnUnloadedSceneGroup(SceneGroup group) { heard.Add("unloaded " + group.name); }
	}

	// Scene groups streamed in and out by the RuntimeSceneManager, their registry and cross-group links; the prefab registry.
	public class SceneStreamingTests : EngineTest
	{
		Camera camera;
		RuntimeSceneManager sceneManager;
		GroupListener listener;
		GameObject midLod, farLod, rocket;

		// Three areas along the z axis, 600 each: the budget holds two (the stand-in device's 2048 MB rate High: 1500).
		// Near has the ground; Near and Mid areas follow each other.
		void BuildWorld()
		{
			Register("Near", 1, root =>
			{
				Child(root, "Ground", new Vector3(0f, 2.5f, 10f)).AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);
				var area = Child(root, "Area", new Vector3(0f, 0f, 10f)).AddComponent<StartActionArea>();
				return new[] { Link(area, "NextArea", "Mid", "Area") };
			});
			Register("Mid", 2, root =>
			{
				var area = Child(root, "Area", new Vector3(0f, 0f, 40f)).AddComponent<StartActionArea>();
				return new[] { Link(area, "PreviousArea", "Near", "Area") };
			});
			Register("Far", 3, root =>
			{
				Child(root, "Area", new Vector3(0f, 0f, 200f)).AddComponent<StartActionArea>();
				return new ReferenceManager.Link[0];
			});

			EngineHost.BuildScene(() =>
			{
				camera = MainCamera(Vector3.zero);
				midLod = new GameObject("Mid LOD");
				farLod = new GameObject("Far LOD");
				sceneManager = new GameObject("SceneManager").AddComponent<RuntimeSceneManager>();
				Inspector.Set(sceneManager, "sceneData", new[]
				{
					Data("root", 0, Vector3.zero),
					Data("Near", 600, new Vector3(0f, 0f, 10f)),
					Data("Mid", 600, new Vector3(0f, 0f, 40f), midLod),
					Data("Far", 600, new Vector3(0f, 0f, 200f), farLod),
				});
				listener = new GameObject("Listener").AddComponent<GroupListener>();
				rocket = new GameObject("Rocket");
				rocket.transform.position = new Vector3(0f, 5f, 10f);
				rocket.AddComponent<StartOnGround>();
			});
		}

		static StartActionArea Area(string group)
		{
			SceneGroup sceneGroup = SceneGroup.FindGroup(group);
			return sceneGroup != null ? sceneGroup.FindObject("Area").GetComponent<StartActionArea>() : null;
		}

		static bool Loaded(params string[] groups) { return groups.All(g => SceneGroup.FindGroup(g) != null); }

		[Fact]
		public void NearestGroupsStreamInWithinTheBudgetAndFollowThePlayer()
		{
			BuildWorld();
			Assert.True(EngineHost.StepUntil(() => Loaded("Near", "Mid"), 2f));
			EngineHost.Step(3);
			Assert.Null(SceneGroup.FindGroup("Far"));
			Assert.Equal(0.8f, sceneManager.CurrentBudgetRatio, 4);
			// Loading hides the low-detail stand-in of the group; the listener was told; the ground under the rocket came in.
			Assert.False(midLod.activeSelf);
			Assert.True(farLod.activeSelf);
			Assert.Contains("loaded Near", listener.heard);
			Assert.Contains("loaded Mid", listener.heard);
			Assert.Equal(3f, rocket.transform.position.y, 3);
			// The areas cut apart by the split point at each other again.
			Assert.Same(Area("Mid"), Area("Near").NextArea);
			Assert.Same(Area("Near"), Area("Mid").PreviousArea);

			// The player (here the camera) goes far out along the path: Far comes in, Near goes.
			camera.transform.position = new Vector3(0f, 0f, 190f);
			Assert.True(EngineHost.StepUntil(() => Loaded("Far") && SceneGroup.FindGroup("Near") == null, 2f));
			Assert.True(Loaded("Mid"));
			Assert.False(farLod.activeSelf);
			Assert.Contains("unloaded Near", listener.heard);
			Assert.True(Area("Mid").PreviousArea == null);

			// Coming back brings Near in again and its links are attached anew.
			camera.transform.position = Vector3.zero;
			Assert.True(EngineHost.StepUntil(() => Loaded("Near", "Mid") && SceneGroup.FindGroup("Far") == null, 2f));
			Assert.True(farLod.activeSelf);
			Assert.Same(Area("Near"), Area("Mid").PreviousArea);
			Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception);
		}

		[Fact]
		public void RequiredGroupsComeFirstAndEveryRequestIsAnsweredOnceDone()
		{
			BuildWorld();
			Assert.True(EngineHost.StepUntil(() => Loaded("Near", "Mid"), 2f));

			// An area entered far away (a teleport) asks for its group.
			int answered = 0;
			sceneManager.UpdateAndLoadGroups(() => answered++, new List<string> { "Far" });
			Assert.True(EngineHost.StepUntil(() => answered == 1, 2f));
			Assert.True(Loaded("Far", "Near"));
			Assert.Null(SceneGroup.FindGroup("Mid"));
			Assert.True(midLod.activeSelf);
			Assert.Contains("unloaded Mid", listener.heard);

			// Asking again for what is already loaded is answered too, with nothing loaded or unloaded.
			int listenerCount = listener.heard.Count;
			sceneManager.UpdateAndLoadGroups(() => answered++, new List<string> { "Far" });
			Assert.True(EngineHost.StepUntil(() => answered == 2, 1f));
			Assert.Equal(listenerCount, listener.heard.Count);
		}

		[Fact]
		public void GroupsAtTheSameDistanceAndAGroupWithoutSceneDoNotStopTheStreaming()
		{
			// Two groups whose bounds were left at the default centre, and one whose scene is not in the build.
			Register("Left", 1, root => new ReferenceManager.Link[0]);
			Register("Right", 2, root => new ReferenceManager.Link[0]);
			EngineHost.BuildScene(() =>
			{
				MainCamera(new Vector3(0f, 0f, -30f));
				sceneManager = new GameObject("SceneManager").AddComponent<RuntimeSceneManager>();
				Inspector.Set(sceneManager, "sceneData", new[]
				{
					Data("root", 0, Vector3.zero),
					new RuntimeSceneManager.SceneData { sceneName = "Left", groupInfo = new RuntimeSceneManager.GroupInfo { groupName = "Left", cost = 100, dependencies = new string[0] } },
					new RuntimeSceneManager.SceneData { sceneName = "Right", groupInfo = new RuntimeSceneManager.GroupInfo { groupName = "Right", cost = 100, dependencies = new string[0] } },
					Data("Lost", 100, new Vector3(0f, 0f, 50f)),
				});
			});

			int answered = 0;
			sceneManager.UpdateAndLoadGroups(() => answered++);
			Assert.True(EngineHost.StepUntil(() => answered == 1, 2f));
			Assert.True(Loaded("Left", "Right"));
			Assert.True(Logged("Scene 'Lost' couldn't be loaded"));
			Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception);

			// A smaller budget leaves Lost out; a later request is answered too.
			Inspector.Set(sceneManager, "budget", 250);
			sceneManager.UpdateAndLoadGroups(() => answered++);
			Assert.True(EngineHost.StepUntil(() => answered == 2, 2f));
		}

		[Fact]
		public void GroupDependenciesLoadWithTheGroupAndCountInTheBudget()
		{
			Register("Island", 1, root => new ReferenceManager.Link[0]);
			Register("Bridge", 2, root => new ReferenceManager.Link[0]);
			Register("Cave", 3, root => new ReferenceManager.Link[0]);
			EngineHost.BuildScene(() =>
			{
				MainCamera(Vector3.zero);
				sceneManager = new GameObject("SceneManager").AddComponent<RuntimeSceneManager>();
				Inspector.Set(sceneManager, "sceneData", new[]
				{
					Data("root", 0, Vector3.zero),
					Data("Island", 800, new Vector3(0f, 0f, 10f), null, "Bridge"),
					Data("Bridge", 600, new Vector3(0f, 0f, 300f)),
					Data("Cave", 200, new Vector3(0f, 0f, 60f)),
				});
			});

			// Island and its bridge fill 1400 of 1500: the nearer Cave does not fit after them.
			Assert.True(EngineHost.StepUntil(() => Loaded("Island", "Bridge"), 2f));
			EngineHost.Step(25);
			Assert.Null(SceneGroup.FindGroup("Cave"));
		}

		[Fact]
		public void PrefabRegistryFindsPrefabsByNameOnceItsSceneIsLoaded()
		{
			GameObject nemie = EngineHost.CreatePrefab(() => new GameObject("Nemie"));
			GameObject nemieA = EngineHost.CreatePrefab(() => new GameObject("Nemie-A"));
			EngineHost.RegisterScene("PrefabRegister", 5, () =>
				new GameObject("Registry").AddComponent<PrefabRegister>().prefabs = new[] { nemie, nemieA });

			UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("PrefabRegister", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			EngineHost.Step();

			Assert.Same(nemieA, PrefabRegister.Find("Nemie-A"));
			Assert.Same(nemie, PrefabRegister.Find("Nemie"));
			Assert.Null(PrefabRegister.Find("Nemie-Z"));
		}
	}
}
