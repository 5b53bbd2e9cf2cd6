/*
 * Each physics step removes last step's offset and rotation, then applies a new one from Perlin
 * noise scaled by GameManager.control.screenShake, so the shake never builds up a drift. Noise
 * lies roughly in 0..1 and is halved; for example, with a shake of 1 and noise of 0.8, the axis
 * moves 0.4 before the per-axis amounts are applied.
 */
using UnityEngine;

public class Noise : MonoBehaviour
{
    Vector3 shakeOffset;
    Vector3 shake;

    Vector3 lastShake;

    public Vector3 positionShakeAmount = Vector3.one;
    public Vector3 rotationShakeAmount = Vector3.one;

    void Start()
    {
        // A random row per axis gives each axis its own independent noise.
        shakeOffset.x = Random.Range(-100, 100);
        shakeOffset.y = Random.Range(-100, 100);
        shakeOffset.z = Random.Range(-100, 100);
    }

    void FixedUpdate()
    {
        // Undoes the previous step's position and rotation before the new shake is applied.
        transform.position -= new Vector3(lastShake.x * positionShakeAmount.x, lastShake.y * positionShakeAmount.y, lastShake.z * positionShakeAmount.z);
        transform.rotation *= Quaternion.Inverse(Quaternion.Euler(lastShake.x * rotationShakeAmount.x, lastShake.y * rotationShakeAmount.y, lastShake.z * rotationShakeAmount.z));

        shake.x = Mathf.PerlinNoise(Time.time * 5, shakeOffset.x) / 2 * GameManager.control.screenShake;
        shake.y = Mathf.PerlinNoise(Time.time * 5, shakeOffset.y) / 2 * GameManager.control.screenShake;
        shake.z = Mathf.PerlinNoise(Time.time * 5, shakeOffset.z) / 2 * GameManager.control.screenShake;

        Vector3 positionShake = new Vector3(shake.x * positionShakeAmount.x, shake.y * positionShakeAmount.y, shake.z * positionShakeAmount.z);

        transform.position += positionShake;

        transform.rotation *= Quaternion.Euler(shake.x * rotationShakeAmount.x, shake.y * rotationShakeAmount.y, shake.z * rotationShakeAmount.z);

        lastShake = shake;
    }
}
