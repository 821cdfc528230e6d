/*
 * Draws an outline behind a TextMesh by creating eight child copies in Start, each shifted by
 * outlineWidth in one of eight directions and drawn in outlineColor. The copies hold their own
 * text, so OnTextUpdated must be called whenever the main text changes.
 */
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
			GameObject outline = new GameObject(base.gameObject.name + "_outline" + i, typeof(TextMesh));
			outline.layer = base.gameObject.layer;
			outline.transform.parent = base.transform;
			outline.transform.localScale = Vector3.one;
			outline.transform.localRotation = Quaternion.identity;
			// Divided by the parent's x scale so the shift equals outlineWidth in the parent's
			// parent space; for example, width 1 at scale 0.5 gives a local offset of 2. Diagonal
			// offsets are √2 times farther.
			outline.transform.localPosition = GetOffset(i) * outlineWidth / base.transform.localScale.x;
			TextMesh outlineText = outline.GetComponent<TextMesh>();
			childTexts[i] = outlineText;
			outlineText.alignment = textMesh.alignment;
			outlineText.anchor = textMesh.anchor;
			outlineText.characterSize = textMesh.characterSize;
			outlineText.font = textMesh.font;
			outlineText.fontSize = textMesh.fontSize;
			outlineText.fontStyle = textMesh.fontStyle;
			outlineText.richText = textMesh.richText;
			outlineText.tabSize = textMesh.tabSize;
			outlineText.lineSpacing = textMesh.lineSpacing;
			// A larger offsetZ places each copy behind the main text.
			outlineText.offsetZ = textMesh.offsetZ + 1f;
			outlineText.color = outlineColor;
			MeshRenderer outlineRenderer = outline.GetComponent<MeshRenderer>();
			// Uses the main text's material so the copies render with the same font texture.
			outlineRenderer.material = meshRenderer.material;
			outlineRenderer.shadowCastingMode = ShadowCastingMode.Off;
			outlineRenderer.receiveShadows = false;
		}
		OnTextUpdated(textMesh.text);
	}

	public void OnTextUpdated(string newText)
	{
		for (int i = 0; i < 8; i++)
		{
			childTexts[i].text = newText;
		}
	}

	private Vector3 GetOffset(int i)
	{
		// Runs clockwise starting from straight up; the zero default is never reached for 0 to 7.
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
