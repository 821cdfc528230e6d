using UnityEngine;

/// <summary>
/// Realtime shadow of one character. It lives under the character light and owns a child camera
/// that looks at the target along the light's direction from castingDistance away; Shadow turns
/// that camera on and off. The shadow goes away together with its target.
/// </summary>
public class CharacterShadow : MonoBehaviour
{
	public float castingDistance = 1.0f;
	public GameObject target;
	public float lightness = 0.9f;
	public LayerMask extraIgnoreMask = 0;
	public int textureSize = 128;
	public Texture fadeoutTexture;
	public Shader characterShader;
	public Shader shadowProjector;

	private Camera shadowCamera;

	void Start()
	{
		GameObject cameraObject = new GameObject("ShadowCamera", typeof(Camera));
		cameraObject.transform.parent = transform;
		cameraObject.transform.localPosition = Vector3.zero;
		cameraObject.transform.localRotation = Quaternion.identity;

		shadowCamera = cameraObject.GetComponent<Camera>();
		shadowCamera.orthographic = true;
		shadowCamera.orthographicSize = castingDistance;
	}

	/// <summary>
	/// Follows the target after it has moved this frame.
	/// </summary>
	void LateUpdate()
	{
		if (target == null)
		{
			Destroy(gameObject);
			return;
		}

		if (shadowCamera != null)
		{
			Transform light = transform.parent != null ? transform.parent : transform;
			Vector3 lightDirection = light.forward;
			shadowCamera.transform.position = target.transform.position - lightDirection * castingDistance;
			shadowCamera.transform.rotation = Quaternion.LookRotation(lightDirection);
		}
	}
}
