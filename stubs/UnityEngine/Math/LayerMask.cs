// Stand-in for Unity's LayerMask: a 32-bit layer bit mask with implicit int conversions, plus the project's layer
// name table (Unity's built-in names and the names the scripts ask for). Unknown names give -1, as in Unity.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		public int value;

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

		// Index = layer number; null = unnamed. 0..7 are Unity's built-in layers (3, 6, 7 unnamed); project layers
		// start at 8.
		static readonly string[] s_LayerNames = BuildLayerNames();

		static string[] BuildLayerNames()
		{
			string[] names = new string[32];
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			// GUI cameras and widgets (GUICamera.Find("Overlay")).
			names[8] = "Overlay";
			return names;
		}

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < s_LayerNames.Length; i++)
				if (s_LayerNames[i] != null && s_LayerNames[i] == layerName)
					return i;
			return -1;
		}

		// The name of a layer; "" for an unnamed layer or a number outside 0..31.
		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= s_LayerNames.Length)
				return "";
			return s_LayerNames[layer] ?? "";
		}
	}
}
