/*
 * Animates one status icon through slide-in, hold, slide-out and self-destruction. It runs on
 * unscaled time, so it keeps moving when Time.timeScale is zero. DeviceEvents places it with Init,
 * may cut it short with Remove, and is told when it is destroyed.
 */
using UnityEngine;
using CalmBlue;

public class DeviceStatusIcon : MonoBehaviour
{
    private DeviceEvents owner = null;
    private BLEDeviceType deviceType;

    private float age = 0.0f;
    public float lifeTime = 5.0f;
    public float spawnTime = 1.0f;
    public float despawnTime = 1.0f;
    private Vector3 startPos = Vector3.zero;
    private Vector3 desiredPos = Vector3.zero;

    public AnimationCurve inCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    public BLEDeviceType DeviceType
    {
        get { return deviceType; }
    }

    private void OnDestroy()
    {
        if (owner != null)
        {
            owner.RemoveIcon(this);
            owner = null;
        }
    }

    void Update()
    {
        age += Time.unscaledDeltaTime;

        if (age < spawnTime)
        {
            float spawnPercent = age / spawnTime;
            spawnPercent = Mathf.Clamp01(inCurve.Evaluate(spawnPercent));

            transform.localPosition = Vector3.Lerp(startPos, desiredPos, spawnPercent);
        }
        else if(age >= lifeTime)
        {
            Destroy(gameObject);
        }
        else if(age >= (lifeTime - despawnTime))
        {
            float despawnPercent = (age - (lifeTime - despawnTime)) / despawnTime;
            // Uses the same curve in reverse, so the exit retraces the entry path back to
            // startPos.
            despawnPercent = Mathf.Clamp01(inCurve.Evaluate(1.0f - despawnPercent));

            transform.localPosition = Vector3.Lerp(startPos, desiredPos, despawnPercent);
        }
        else
        {
            transform.localPosition = desiredPos;
        }
    }

    public void Init(DeviceEvents owner, BLEDeviceType deviceType, Vector3 desiredPos)
    {
        this.owner = owner;
        this.deviceType = deviceType;
        this.startPos = transform.localPosition;
        this.desiredPos = desiredPos;
    }

    public void Remove()
    {
        if (age < spawnTime)
        {
            float spawnPercent = age / spawnTime;
            // Jumps into the despawn phase at the matching point. With spawnTime 1, lifeTime 5,
            // despawnTime 1 and age 0.4, age becomes 4.6. That gives a despawn percent of 0.6 and
            // a curve input of 0.4, which is the position the icon already had.
            age = (lifeTime - (spawnPercent * despawnTime));
        }
        else if(age < (lifeTime - despawnTime))
        {
            age = (lifeTime - despawnTime);
        }
    }
}
