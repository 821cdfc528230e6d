using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tests.Core
{
	// Scenes as the scene-split tool leaves them: each group scene has a root object named after the group, holding
	// its SceneGroup (every object mapped by its path inside the group) and the links that were cut from it.
	static class GroupScenes
	{
		// fill builds the group's objects under its root and gives the links cut from them.
		public static void Register(string group, int buildIndex, Func<Transform, ReferenceManager.Link[]> fill)
		{
			EngineHost.RegisterScene(group, buildIndex, () =>
			{
				var root = new GameObject(group);
				AddSceneGroup(root, group, fill(root.transform));
			});
		}

		public static SceneGroup AddSceneGroup(GameObject root, string group, params ReferenceManager.Link[] links)
		{
			var mapped = new List<SceneGroup.TrackedObject>();
			Map(root.transform, "", mapped);
			SceneGroup sceneGroup = root.AddComponent<SceneGroup>();
			Inspector.Set(sceneGroup, "groupName", group);
			Inspector.Set(sceneGroup, "mappedObjects", mapped.ToArray());
			Inspector.Set(sceneGroup, "links", links);
			return sceneGroup;
		}

		static void Map(Transform parent, string prefix, List<SceneGroup.TrackedObject> mapped)
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				string path = prefix + child.name;
				mapped.Add(new SceneGroup.TrackedObject { path = path, obj = child.gameObject });
				Map(child, path + "/", mapped);
			}
		}

		public static GameObject Child(Transform parent, string name, Vector3 position)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent);
			go.transform.position = position;
			return go;
		}

		public static ReferenceManager.Link Link(Component source, string field, string group, string path)
		{
			return new ReferenceManager.Link { source = source, fieldName = field, groupName = group, groupPath = path };
		}

		// The scene manager's entry for a group: its scene has the group's name.
		public static RuntimeSceneManager.SceneData Data(string group, int cost, Vector3 centre, GameObject lod = null, params string[] dependencies)
		{
			return new RuntimeSceneManager.SceneData
			{
				sceneName = group,
				groupInfo = new RuntimeSceneManager.GroupInfo
				{
					groupName = group,
					cost = cost,
					dependencies = dependencies,
					bounds = new Bounds(centre, new Vector3(20f, 10f, 20f)),
					lodObject = lod,
				},
			};
		}

		public static Camera MainCamera(Vector3 position)
		{
			var go = new GameObject("Main Camera");
			go.tag = "MainCamera";
			go.transform.position = position;
			return go.AddComponent<Camera>();
		}
	}
}
