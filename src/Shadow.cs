/*
 * Gives a character a shadow whose kind depends on the global shadow setting. The first kind is a
 * high-quality CharacterShadow object placed under a scene light object. The second is a projector
 * prefab parented to the character. With neither, the component disables itself. Start builds the
 * shadow once. Each frame, Update hides it when the character is beyond the shadow distance from
 * the main camera or below ground. For projector shadows, LateUpdate then slides the projector
 * under the centre of the character's renderers. The public methods let other code switch the
 * shadow or its realtime camera on and off.
 */
using UnityEngine;

public class Shadow : MonoBehaviour
{
    /// <summary>
    /// Characters whose pivot drops below this world height lose their shadow while within range.
    /// </summary>
    const float UnderGroundHeight = 0.0f;
    public GameObject shadowPrefab;
    public float farClipPlane = 2.0f;
    public float height = 0.3f;
    public float sizeScale = 1.0f;
    public float extraSize = 0.0f;
    public bool highQuality = false;
    public float highQualityDistance = 1.0f;
    public float highQualityLightness = 0.9f;
    public LayerMask highQualityIgnoreMask = 0;
    public int highQualityTextureSize = 128;
    public Texture highQualityFadeoutTexture;
    private GameObject shadowObj;
    private Renderer[] renderers;
    /// <summary>
    /// When false, Update stops managing visibility, so the shadow stays hidden until EnableShadow
    /// is called.
    /// </summary>
    private bool shadowEnabled = true;

    [SerializeField]
    private Shader characterShader;
    [SerializeField]
    private Shader shadowProjector;

    void Start()
    {
        var shadowMode = QualityManager.ShadowSettings;

        // Under FULL_SHADOW, a component without highQuality set gets no shadow at all; only
        // SIMPLE_SHADOW builds the projector shadow.
        if (highQuality && shadowMode == QualityManager.ShadowMode.FULL_SHADOW)
        {
            SetupHighQalityShadow();
        }
        else if (shadowMode == QualityManager.ShadowMode.SIMPLE_SHADOW)
        {
            SetupLowQualityShadow();
        }
        else
        {
            // No shadow
            enabled = false;
        }
    }

    private void Update()
    {
        if (shadowEnabled && shadowObj != null)
        {
            // Check if we are close enough to the camera to have shadow rendered
            float maxDistance = QualitySettings.shadowDistance;
            // Squared so it can be compared with sqrMagnitude without a square root; a shadow
            // distance of 40 gives 1600.
            maxDistance *= maxDistance;

            var cam = Camera.main;
            // With no main camera, distance is measured from the world origin.
            var camPos = Vector3.zero;
            if (cam != null)
            {
                camPos = cam.transform.position;
            }

            var distance = (transform.position - camPos).sqrMagnitude;
            if (distance <= maxDistance)
            {
                // Check if we are underground
                if (transform.position.y < UnderGroundHeight)
                {
                    // Disable renderer
                    if (shadowObj.activeSelf)
                    {
                        shadowObj.SetActive(false);
                    }
                }
                else
                {
                    if (!shadowObj.activeSelf)
                    {
                        shadowObj.SetActive(true);
                    }
                }
            }
            else
            {
                // Disable shadow
                if (shadowObj.activeSelf)
                {
                    shadowObj.SetActive(false);
                }
            }
        }
    }

    void LateUpdate()
    {
        // If we are using Simple Shadows, we must have character horizontal movement offset from shadow
        if (shadowEnabled && shadowObj != null && shadowObj.activeInHierarchy && !highQuality && renderers != null && renderers.Length > 0)
        {
            // The zero-sized start value is replaced by the first renderer's bounds, so the origin
            // is not pulled into the union.
            Bounds b = new Bounds(Vector3.zero, Vector3.zero);
            for (int i = 0; i < renderers.Length; ++i)
            {
                if (i == 0)
                {
                    b = renderers[0].bounds;
                } else
                {
                    b.Encapsulate(renderers[i].bounds);
                }
            }

            Vector3 pos = b.center;
            // Converted to local space so only the horizontal offset is copied, while the
            // projector keeps its local height.
            pos = transform.InverseTransformPoint(pos);

            float height = shadowObj.transform.localPosition.y;
            shadowObj.transform.localPosition = new Vector3(pos.x, height, pos.z);
        }
    }

    public void ActivateRealtime()
    {
        if (highQuality && shadowObj != null)
        {
            // Only high-quality shadows are expected to carry a child camera; if none is found the
            // call has no effect.
            var camera = shadowObj.GetComponentInChildren<Camera>();
            if (camera != null)
            {
                camera.enabled = true;
            }
        }
    }

    public void DeactivateRealtime()
    {
        if (highQuality && shadowObj != null)
        {
            var camera = shadowObj.GetComponentInChildren<Camera>();
            if (camera != null)
            {
                camera.enabled = false;
            }
        }
    }

    /// <summary>
    /// Visibility set here may be overridden on the next Update by the distance and ground checks.
    /// </summary>
    public void EnableShadow()
    {
        shadowEnabled = true;
        if (shadowObj != null)
        {
            shadowObj.SetActive(true);
        }
    }

    /// <summary>
    /// Clearing the flag stops Update from reactivating the shadow.
    /// </summary>
    public void DisableShadow()
    {
        shadowEnabled = false;
        if (shadowObj != null)
        {
            shadowObj.SetActive(false);
        }
    }

    private void SetupHighQalityShadow()
    {
        // The lookup is by absolute hierarchy path, so the light object must sit directly under a
        // root object with exactly these names.
        var charaLight = GameObject.Find("/Systems/CharacterLight");
        if (charaLight != null)
        {
            // Setup properties
            shadowObj = new GameObject("Shadow(" + name + ")", typeof(CharacterShadow));
            // The shadow object is parented to the light, not to the character, and follows the
            // character through its target field.
            shadowObj.transform.parent = charaLight.transform;
            shadowObj.transform.localPosition = Vector3.zero;
            shadowObj.transform.localRotation = Quaternion.identity;
            // Setup shadow effect
            int textureSize = Mathf.Min(highQualityTextureSize * QualitySettings.shadowCascades, Mathf.Max(highQualityTextureSize, 1024));
            var chara = shadowObj.GetComponent<CharacterShadow>();
            chara.castingDistance = highQualityDistance;
            chara.target = gameObject;
            chara.lightness = highQualityLightness;
            chara.extraIgnoreMask = highQualityIgnoreMask;
            chara.textureSize = textureSize;
            chara.fadeoutTexture = highQualityFadeoutTexture;
            chara.characterShader = characterShader;
            chara.shadowProjector = shadowProjector;
        }
        else
        {
            Debug.LogWarning("Unable to find CharacterLight in scene! Unable to use high quality shadows.");
            // Fallback to low quality shadows
            SetupLowQualityShadow();
        }
    }

    private void SetupLowQualityShadow()
    {
        // Without a prefab shadowObj stays null, and Update and LateUpdate then do nothing.
        if (shadowPrefab == null)
        {
            return;
        }

        float scaleX = transform.localScale.x;
        float scaleY = transform.localScale.y;
        // Treats a near-zero scale as 1, so the division below cannot blow up.
        if (scaleX < 0.01f && scaleY < 0.01f)
        {
            scaleX = 1.0f;
            scaleY = 1.0f;
        }

        shadowObj = Instantiate<GameObject>(shadowPrefab);
        shadowObj.transform.parent = this.transform;
        // Dividing by the parent's Y scale keeps the projector at the given height in world units.
        // For example, height 0.3 on a character scaled 2 gives a local height of 0.15.
        shadowObj.transform.localPosition = new Vector3(0, height / scaleY, 0);
        // Rotating 90 degrees about X turns the projector's forward axis to point down the
        // parent's Y axis.
        shadowObj.transform.localRotation = Quaternion.Euler(90, 0, 0);
        shadowObj.transform.localScale = Vector3.one;
        Projector pr = shadowObj.GetComponent<Projector>();

        float collideRange = 0.7f;
        if(GetComponent<Collider>() != null)
        {
            if (GetComponent<Collider>() is CapsuleCollider)
            {
                collideRange = (GetComponent<Collider>() as CapsuleCollider).radius;
            }
            else if (GetComponent<Collider>() is CharacterController)
            {
                collideRange = (GetComponent<Collider>() as CharacterController).radius;
            }
            else if (GetComponent<Collider>() is SphereCollider)
            {
                collideRange = (GetComponent<Collider>() as SphereCollider).radius;
            }
            else if (GetComponent<Collider>() is BoxCollider)
            {
                // A box has no radius, so 40% of its diagonal is used instead; a 1x1x1 box gives
                // about 1.732 * 0.4 = 0.69.
                collideRange = (GetComponent<Collider>() as BoxCollider).size.magnitude * 0.4f;
            }
        }
        // With capsule radius 0.5, X scale 2, sizeScale 1 and extraSize 0.1, the result is 0.5 * 2
        // * 1 + 0.1 = 1.1.
        collideRange *= scaleX * sizeScale;
        collideRange += extraSize;
        pr.orthographicSize = collideRange;
        pr.farClipPlane = farClipPlane;
        // Excluding the character's own layer keeps the shadow from being projected onto the
        // character itself.
        pr.ignoreLayers |= (1 << gameObject.layer) | highQualityIgnoreMask;
        // Cached here for LateUpdate's centring; high-quality shadows never fill this array.
        renderers = GetComponentsInChildren<Renderer>();
    }
}
