/*
 * Moves a camera rig by a 2D offset and a zoom-driven depth, and adds short shakes for hits. Each
 * frame Update runs one shake source, with the random wave taking priority over the head, body and
 * horse states. It then advances any size tween and eases the offset toward the desired offset at
 * a speed that grows with distance. Finally it adds the shake and writes the local position. Size
 * maps to depth as z = 998 * size - 998, so size 1 gives z 0 and size 0.5 gives z -499. Raycast
 * helpers aim through the screen centre at the Enemy layer, and the static instance serves
 * Position.
 */
using System.Collections.Generic;
using UnityEngine;

using DataStructure;

public class GameCamera : MonoBehaviour 
{
    public enum State
    {
        Normal,
        HeadShot,
        BodyShot,
        HorseShot,
    }

    private const float HeadShotLength = 1.0f;
    private const float HeadShotOffset = -600.0f;
    private const float BodyShotLength = 0.5f;
    private const float BodyShotOffset = -300.0f;
    private const float HorseShotLength = 1.5f;
    private const float HorseShotOffset = -100.0f;
    private const float HorseShakeFrequency = 1.6666666f;
    private const float ShakeIntensity = 50.0f;
    private const float ShakePeriod = 0.1f;

    /// <summary>
    /// Set in Start and cleared in OnDestroy; Position reads it.
    /// </summary>
    private static GameCamera instance = null;

    private Camera mCamera;
    private State mState = State.Normal;
    /// <summary>
    /// Start time of the current shake state or wave, compared against Time.time by every Update*
    /// method.
    /// </summary>
    private float mStateTime = 0.0f;
    private Vector2 mCameraOffset = Vector2.zero;
    private Vector2 mDesiredOffset = Vector2.zero;
    private Vector2 mCameraShake = Vector2.zero;
    private float mCameraSize = 1.0f;
    private float mShakeFrequency = 0.0f;
    private float mShakeAmplitude = 0.0f;
    private float mShakeDuration = 0.0f;
    private float mTweenStartSize = 1.0f;
    private float mTweenEndSize = 1.0f;
    /// <summary>
    /// Time the size tween began; nonzero means a tween is running, and zero means none.
    /// </summary>
    private float mTweenTime = 0.0f;
    private float mTweenLength = 0.0f;
    private EventDelegate mCallback = null;
    private bool mWave = false;
    private int mWaveIndex = 0;
    private Vector2 mWavePoint = Vector2.zero;
    
    private RadialBlur mRadialBlur = null;

	// Use this for initialization
    void Start()
    {
        // Requires a child named Camera under this object's grandparent; the blur is added to that
        // camera disabled.
        mCamera = transform.parent.parent.Find("Camera").gameObject.GetComponent<Camera>();
        mRadialBlur = mCamera.gameObject.AddComponent<RadialBlur>();
        mRadialBlur.rbShader = Resources.Load("Shaders/CustomShader") as Shader;
        mRadialBlur.blurStrength = 3.5f;
        mRadialBlur.radius = 0.5f;
        mRadialBlur.enabled = false;
        instance = this;
	}

    void OnDestroy()
    {
        Destroy(mRadialBlur);
        instance = null;
    }
	
	// Update is called once per frame
	void Update () 
    {
        if (mWave)
        {
            UpdateShake();
        }
        else if (mState == State.HeadShot)
        {
            UpdateHeadShot();
        }
        else if (mState == State.BodyShot)
        {
            UpdateBodyShot();
        }
        else if (mState == State.HorseShot)
        {
            UpdateHorseShot();
        }

        UpdateTweenSize();

        float distance = Vector2.Distance(mCameraOffset, mDesiredOffset);
        // Step is (CameraMoveSpeed + distance * CameraMoveDistCoff) * deltaTime, so large gaps
        // close faster and the motion slows near the target.
        mCameraOffset = Vector2.MoveTowards(mCameraOffset, mDesiredOffset, (Defines.CameraMoveSpeed + distance * Defines.CameraMoveDistCoff) * Time.deltaTime);
        Vector2 offsetWithShake = mCameraOffset;
        offsetWithShake += mCameraShake;

        // The top limit matches Move's y range but is applied after the shake, so a shake can
        // never push the view above 341.
        offsetWithShake.y = Mathf.Min(offsetWithShake.y, 341.0f);

        transform.localPosition = new Vector3(offsetWithShake.x, offsetWithShake.y, transform.localPosition.z);
	}

    public Camera GetCamera()
    {
        return mCamera;
    }

    public Vector3 GetWorldToScreen()
    {
        return new Vector3(transform.localPosition.x, transform.localPosition.y, 0.0f);
    }

    /// <summary>
    /// Clamps to x in [-1686, 1686] and y in [-341, 341] and sets the desired offset to the result,
    /// so a drag moves directly with no easing back.
    /// </summary>
    public void Move(Vector2 offset)
    {
        mCameraOffset += offset;

        mCameraOffset.x = Mathf.Clamp(mCameraOffset.x, -1686.0f, 1686.0f);
        mCameraOffset.y = Mathf.Clamp(mCameraOffset.y, -341.0f, 341.0f);
        
        mDesiredOffset = mCameraOffset;
    }

    /// <summary>
    /// With immediately, the position jumps now and keeps its current depth; otherwise Update eases
    /// toward the new offset.
    /// </summary>
    public void SetOffset(Vector2 offset, bool immediately = false)
    {
        mDesiredOffset = offset;
        if (immediately)
        {
            mCameraOffset = offset;
            transform.localPosition = new Vector3(offset.x, offset.y, transform.localPosition.z);
        }
    }

    /// <summary>
    /// Divides by Move's clamp limits, so an offset of (843, -170.5) gives (0.5, -0.5).
    /// </summary>
    public Vector2 GetOffsetPercent()
    {
        Vector2 percent = new Vector2(mCameraOffset.x / 1686.0f, mCameraOffset.y / 341.0f);
        return percent;
    }

    public void HeadInjury()
    {
        mState = State.HeadShot;
        mStateTime = Time.time;
    }

    public void Injury()
    {
        mState = State.BodyShot;
        mStateTime = Time.time;
    }

    /// <summary>
    /// Unlike the head and body shots, duration, frequency and amplitude come from the caller.
    /// </summary>
    public void HorseInjury(float duration = HorseShotLength, float frequency = HorseShakeFrequency, float amplitude = HorseShotOffset)
    {
        mState = State.HorseShot;
        mStateTime = Time.time;
        mShakeDuration = duration;
        mShakeFrequency = frequency;
        mShakeAmplitude = amplitude;
    }
    
    /// <summary>
    /// Rounds the elapsed time up to the next full cycle so the sine shake ends where it crosses
    /// zero. For example, frequency 1.6666666 gives a 0.6 s cycle; 0.75 s elapsed becomes 0.75 +
    /// (0.6 - 0.15) = 1.2 s. An exact multiple still gains one more cycle.
    /// </summary>
    public void StopHorseInjuryShaking()
    {
        float cycleTime = 1 / mShakeFrequency;
        float passTime = Time.time - mStateTime;
        passTime += cycleTime - passTime % cycleTime;
        mShakeDuration = passTime;
    }

    public void SetWave(bool value)
    {
        // Only a real change resets the wave index and clock, so repeated calls keep the current
        // wave going; stopping it drops its shake.
        if (mWave != value)
        {
            mWave = value;
            mWaveIndex = 0;
            mStateTime = Time.time;
            if (!value)
            {
                mCameraShake = Vector2.zero;
            }
        }
    }

    public bool GetWave()
    {
        return mWave;
    }

    public float GetCameraSize()
    {
        return mCameraSize;
    }

    /// <summary>
    /// Sets the size at once and cancels any running tween, dropping its callback so it never
    /// fires.
    /// </summary>
    public void SetCameraSize(float size)
    {
        if (mTweenTime != 0)
        {
            mTweenTime = 0.0f;
            if (mCallback != null)
            {
                mCallback = null;
            }
        }

        mCameraSize = size;
        float z = 998 * size - 998;
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
    }

    /// <summary>
    /// Starts a linear tween from the current size; clearing the callback keeps an earlier tween's
    /// callback from firing at the end of this one.
    /// </summary>
    public void SetCameraSize(float size, float length)
    {
        mTweenTime = Time.time;
        mTweenStartSize = mCameraSize;
        mTweenEndSize = size;
        mTweenLength = length;

        mCallback = null;
    }

    public void SetCameraSize(float size, float length, EventDelegate callback)
    {
        mTweenTime = Time.time;
        mTweenStartSize = mCameraSize;
        mTweenEndSize = size;
        mTweenLength = length;

        mCallback = callback;
    }

    public bool IsRaycastHit()
    {
        Ray myRay = mCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f));
        int mask = 1 << LayerMask.NameToLayer("Enemy");
        float rayLength = mCamera.farClipPlane - mCamera.nearClipPlane;
        return Physics.Raycast(myRay, rayLength, mask);
    }

    /// <summary>
    /// Radius 0 returns every Enemy collider along the centre ray. Otherwise it tests a sphere at
    /// the camera's world depth, with the radius scaled by the first UIRoot's x scale.
    /// </summary>
    public Collider[] GetOverlapColliders(float radius)
    {
        int mask = 1 << LayerMask.NameToLayer("Enemy");
        if (radius == 0.0f)
        {
            Ray myRay = mCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f));
            float rayLength = mCamera.farClipPlane - mCamera.nearClipPlane;
            RaycastHit[] rays = Physics.RaycastAll(myRay, rayLength, mask);

            List<Collider> collders = new List<Collider>();
            foreach (var ray in rays)
            {
                collders.Add(ray.collider);
            }

            return collders.ToArray();
        }
        else
        {
            float realRadius = radius * UIRoot.list[0].transform.localScale.x;
            Collider[] cs = Physics.OverlapSphere(new Vector3(0.0f, 0.0f, transform.position.z), realRadius, mask);
            return cs;
        }
    }

    /// <summary>
    /// Linear between start and end sizes. For example, start 1, end 0.5, length 1 s, halfway gives
    /// size 0.75 and z -249.5. Past the length it snaps to the end, clears the running flag and
    /// runs the callback once.
    /// </summary>
    protected void UpdateTweenSize()
    {
        if (mTweenTime != 0.0f)
        {
            if (Time.time - mTweenTime > mTweenLength)
            {
                mCameraSize = mTweenEndSize;
                float z = 998 * mCameraSize - 998;
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);

                mTweenTime = 0.0f;
                if (mCallback != null)
                {
                    mCallback.Execute();
                }
                
            }
            else
            {
                float per = (Time.time - mTweenTime) / mTweenLength;
                mCameraSize = mTweenStartSize + per * (mTweenEndSize - mTweenStartSize);
                float z = 998 * mCameraSize - 998;
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
            }
        }
    }

    public void SetRadialValue(bool value)
    {
    }

    /// <summary>
    /// Offset starts at -600 (BounceLogic(0) = 0) and bounces back to 0 over one second
    /// (BounceLogic(1) = 1).
    /// </summary>
    public void UpdateHeadShot()
    {
        if (Time.time - mStateTime > HeadShotLength)
        {
            mState = State.Normal;
            mCameraShake = Vector2.zero;
            return;
        }

        float passTime = Time.time - mStateTime;
        float per = passTime / HeadShotLength;

        mCameraShake.y = (1.0f - BounceLogic(per)) * HeadShotOffset;
    }

    /// <summary>
    /// Eases from -300 to 0 over 0.5 s; at the halfway point sin(pi/4) gives about -212.
    /// </summary>
    public void UpdateBodyShot()
    {
        if (Time.time - mStateTime > BodyShotLength)
        {
            mState = State.Normal;
            mCameraShake = Vector2.zero;
            return;
        }

        float passTime = Time.time - mStateTime;
        float per = passTime / BodyShotLength;

        mCameraShake.y = Mathf.Sin(Mathf.PI * 0.5f * (1.0f - per)) * BodyShotOffset;
    }

    /// <summary>
    /// Oscillates by sin(2 * pi * elapsed * frequency) * amplitude until mShakeDuration passes,
    /// then zeroes the shake.
    /// </summary>
    public void UpdateHorseShot()
    {
        if (Time.time - mStateTime > mShakeDuration)
        {
            mState = State.Normal;
            mCameraShake = Vector2.zero;
            return;
        }

        float percycle = (Time.time - mStateTime) * mShakeFrequency;

        mCameraShake.y = Mathf.Sin(2 * Mathf.PI * percycle) * mShakeAmplitude;
    }

    /// <summary>
    /// Every 0.1 s a new random target within 50 units is chosen (the sphere's z is dropped), and
    /// the shake moves toward it at 500 units per second.
    /// </summary>
    public void UpdateShake()
    {
        int index = (int)((Time.time - mStateTime) / ShakePeriod);
        if (index != mWaveIndex)
        {
            mWavePoint = Random.insideUnitSphere * ShakeIntensity;
            mWaveIndex = index;
        }

        mCameraShake = Vector2.MoveTowards(mCameraShake, mWavePoint, 500.0f * Time.deltaTime);
    }

    /// <summary>
    /// Piecewise parabolas of 7.5625 * t^2 that rise from 0 at val 0 to 1 at val 1 with three
    /// shrinking rebounds. For example, the last piece gives 7.5625 * 0.0454546^2 + 0.984375 = 1 at
    /// val 1.
    /// </summary>
    private float BounceLogic(float val)
    {
        if (val < 0.363636f)
        {
            val = 7.5625f * val * val;
        }
        else if (val < 0.727272f)
        {
            float n1 = 7.5625f;
            float t = val - .545454f;
            val = t;
            val = n1 * t * val + .75f;
        }
        else if (val < 0.90909f)
        {
            float n1 = 7.5625f;
            float t = val - .818181f;
            val = t;
            val = n1 * t * val + .9375f;
        }
        else
        {
            float n1 = 7.5625f;
            float t = val - .9545454f;
            val = t;
            val = n1 * t * val + .984375f;
        }

        return val;
    }

    /// <summary>
    /// Returns the rig's local position, or zero when no camera is alive.
    /// </summary>
    public static Vector3 Position()
    {
        if (instance != null)
        {
            return instance.transform.localPosition;
        }

        return Vector3.zero;
    }
}
