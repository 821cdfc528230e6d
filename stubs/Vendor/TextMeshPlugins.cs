// Stand-in for the text-mesh plug-in components BadaTextMesh and RallanorTextMesh: plain holders of the text.
// Nothing is drawn; RegenerateMesh() takes the current text as the text the mesh shows (meshText), as the real
// plug-in only shows a new text after its mesh is rebuilt.
using UnityEngine;

public class BadaTextMesh : MonoBehaviour
{
	public string text = "";

	public string meshText { get; private set; }

	public void RegenerateMesh()
	{
		meshText = text;
	}
}

public class RallanorTextMesh : MonoBehaviour
{
	public string text = "";

	public string meshText { get; private set; }

	public void RegenerateMesh()
	{
		meshText = text;
	}
}
