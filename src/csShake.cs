/*
 * Shakes this object's local position and rotation using Perlin noise. Shake starts at full
 * strength with no decay; after the given time, ShakeOff switches decay on until strength falls
 * below 0.01, and then the position is reset.
 */
using UnityEngine;

public class csShake : MonoBehaviour
{
    [Header("Shake Settings")]
    [SerializeField]
    float fShakeSpeed = 10.0f;
    [SerializeField]
    float fShakeMagnitude = 30.0f;
    [SerializeField]
    float fRotMagnitudeMult = 0.5f;

    [Tooltip("Shake reduction when turning off")]
    [SerializeField]
    float fShakeDecay = 0.3f;

    [Header("DEBUG ONLY DO NOT CHANGE")]
    public bool bShakeAcive = false;

    public float fShakeRaw = 0f;
    public float FShakeRaw
    {
        get { return fShakeRaw; }
        // Strength is always kept in the range 0 to 1.
        set { fShakeRaw = Mathf.Clamp01(value); }
    }
    public float fShakeDecayCurrent = 0f;

    /// <summary>
    /// This advances over time, moving the sample point along the noise field.
    /// </summary>
    private float timeCounter;

    //---------------------------------------------------------------------
    float GetFloat(float seed)
    {
        float val = Mathf.PerlinNoise(seed, timeCounter);
        // This maps Perlin output of about 0 to 1 onto -1 to 1.
        return (val - 0.5f) * 2;
    }

    //---------------------------------------------------------------------
    Vector3 GetVec3()
    {
        // Different seeds keep the x and y offsets independent.
        return new Vector3(GetFloat(1), GetFloat(10), 0);
    }

    //---------------------------------------------------------------------
    void Update()
    {
        if (bShakeAcive && FShakeRaw > 0)
        {
            // Noise speed rises with strength to the power 0.3; a strength of 0.5 gives about 0.81
            // of full speed.
            timeCounter += Time.deltaTime * Mathf.Pow(FShakeRaw, 0.3f) * fShakeSpeed;

            // At full strength with a magnitude of 30, each axis moves up to about ±30.
            Vector3 shakeVector = GetVec3() * fShakeMagnitude * FShakeRaw;

            gameObject.transform.localPosition = shakeVector;
            // The offset vector, scaled by 0.5, becomes x and y turns of up to about ±15 degrees;
            // z stays 0.
            gameObject.transform.localRotation = Quaternion.Euler(shakeVector * fRotMagnitudeMult);

            // Adding 0.3 keeps decay from stalling near zero; the current decay rate is 0 until
            // ShakeOff runs.
            FShakeRaw -= Time.deltaTime * fShakeDecayCurrent * (FShakeRaw + 0.3f);

            if (FShakeRaw < 0.01f)
            {
                this.gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
                this.bShakeAcive = false;
                this.FShakeRaw = 0f;
            }

        }
    }


    //--------------------------------------------------------------
    public void Shake(float fDuration)
    {
        bShakeAcive = true;
        FShakeRaw = 1.0f;
        fShakeDecayCurrent = 0.0f;
        // Each call schedules its own ShakeOff, so overlapping calls can switch decay on early.
        Invoke("ShakeOff", fDuration);
    }

    //--------------------------------------------------------------
    // called through Invoke from Shake
    public void ShakeOff()
    {
        fShakeDecayCurrent = fShakeDecay;
    }
}
