using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(TextMesh))]
public class TextOutline : MonoBehaviour
{
	private TextMesh textMesh;

	public float outlineWidth = 1f;

	public Color outlineColor = Color.black;

	private TextMesh[] childTexts;

	private void Start()
	{
		textMesh = GetComponent<TextMesh>();
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		childTexts = new TextMesh[8];
		for (int i = 0; i < 8; i++)
		{
			GameObject gameObject = new GameObject(base.gameObject.name + "_outline" + i, typeof(TextMesh));
			gameObject.layer = base.gameObject.layer;
			gameObject.transform.parent = base.transform;
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localRotation = Quaternion.identity;
			// Dividing by the parent's x scale keeps the outline width in parent-space units
			// whatever the text's own scale.
			gameObject.transform.localPosition = GetOffset(i) * outlineWidth / base.transform.localScale.x;
			TextMesh component = gameObject.GetComponent<TextMesh>();
			childTexts[i] = component;
			component.alignment = textMesh.alignment;
			component.anchor = textMesh.anchor;
			component.characterSize = textMesh.characterSize;
			component.font = textMesh.font;
			component.fontSize = textMesh.fontSize;
			component.fontStyle = textMesh.fontStyle;
			component.richText = textMesh.richText;
			component.tabSize = textMesh.tabSize;
			component.lineSpacing = textMesh.lineSpacing;
			// A larger offsetZ pushes the copies behind the main text.
			component.offsetZ = textMesh.offsetZ + 1f;
			component.color = outlineColor;
			MeshRenderer component2 = gameObject.GetComponent<MeshRenderer>();
			component2.material = meshRenderer.material;
			component2.shadowCastingMode = ShadowCastingMode.Off;
			component2.receiveShadows = false;
		}
		OnTextUpdated(textMesh.text);
	}

	/// <summary>
	/// Copies are not synced automatically; call this whenever the main text changes.
	/// </summary>
	public void OnTextUpdated(string newText)
	{
		for (int i = 0; i < 8; i++)
		{
			childTexts[i].text = newText;
		}
	}

	private Vector3 GetOffset(int i)
	{
		// Order runs clockwise from up; diagonals are not normalised, so corners sit further out
		// by about 1.41 times the width.
		return (i % 8) switch
		{
			0 => new Vector3(0f, 1f, 0f), 
			1 => new Vector3(1f, 1f, 0f), 
			2 => new Vector3(1f, 0f, 0f), 
			3 => new Vector3(1f, -1f, 0f), 
			4 => new Vector3(0f, -1f, 0f), 
			5 => new Vector3(-1f, -1f, 0f), 
			6 => new Vector3(-1f, 0f, 0f), 
			7 => new Vector3(-1f, 1f, 0f), 
			_ => Vector3.zero, 
		};
	}
}
