/*
 * Moves a camera-world transform by a smoothed 2D offset and adds a shake offset on top of it. The
 * shake comes from either a random wave or a timed injury effect (head, body or horse). The class
 * also tweens a size value that scales the world, and casts rays from the screen centre against
 * the Enemy layer. Update runs each frame in a fixed order: the shake source, then the size tween,
 * then easing the current offset toward the desired offset. Only after that does it write the
 * final local position. The injury states and the wave share the timer mStateTime, so starting one
 * restarts the clock for the other.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour {

	public UIRoot mRoot;
	public Transform mCameraWorld;
	protected Camera mCamera;

	/// <summary>
	/// mCameraOffset is the offset currently applied; mDesiredOffset is the target it eases toward
	/// each frame. mCameraShake is added on top and never stored in either.
	/// </summary>
	protected Vector2 mCameraOffset = Vector2.zero;
	protected Vector2 mDesiredOffset = Vector2.zero;
	public Vector2 mCameraShake = Vector2.zero;

	#region Head And Injury
	public enum State
	{
		Normal,
		HeadShot,	
		BodyShot,
		HorseShot,
	}
	
	/// <summary>
	/// mState stays set after its effect ends only until the matching Update method resets it to
	/// Normal. mStateTime holds the Time.time at which the current effect or wave started.
	/// </summary>
	private State	mState;
	private float	mStateTime;
	
	private const float HeadShotLength 		= 1.0f;    			  			// 头部被击中的抖动时间
	private const float HeadShotOffset 		= -25.0f * 24.0f; 	// 头部被击中的偏移距离

	private const float BodyShotLength 		= HeadShotLength / 2;    			  		// 身体被击中的抖动时间
	private const float BodyShotOffset 		= HeadShotOffset / 2;     // 身体被击中的偏移距离

	private const float HorseShotLength = 1.5f;
	private const float HorseShotOffset = -100f;
	private const float HorseShakePeriod= 0.15f;
	#endregion

	#region Shake
	private const float ShakeIntensity = 50.0f;
	private const float ShakePeriod = 0.1f;
	#endregion

	/// <summary>
	/// mTweenTime of 0 means no size tween is running. Any other value is the Time.time at which
	/// the tween started.
	/// </summary>
	protected float			mCameraSize;
	protected float			mTweenTime = 0f;
	protected float			mTweenStartSize = 1.0f;
	protected float			mTweenEndSize = 1.0f;
	protected float			mTweenLength = 0f;
	protected EventDelegate mCallback;

	/// <summary>
	/// mWaveIndex counts whole ShakePeriod steps since SetWave. mWavePoint is the random target
	/// that the shake currently moves toward.
	/// </summary>
	protected bool		mWave = false;
	protected int		mWaveIndex = 0;
	protected Vector2 	mWavePoint = Vector2.zero;

	// Use this for initialization
	void Start () {
		mCamera = GetComponent< Camera >();
	}

	// Update is called once per frame
	public void Update () {
		// O and P keys turn the random wave on and off directly.
		if( Input.GetKeyDown( KeyCode.O ) ) {
			SetWave( true );
		} else if ( Input.GetKeyDown( KeyCode.P ) ) {
			SetWave( false );
		}
		// The wave takes precedence. While it runs, an injury state is left pending, and it
		// resumes with the timer that SetWave reset.
		if( mWave ) {
			UpdateShake();
		} else if ( mState == State.HeadShot ) {
			UpdateHeadShot();
		} else if ( mState == State.BodyShot ) {
			UpdateBodyShot();
		} else if ( mState == State.HorseShot ) {
			UpdateHorseShot();
		}

		UpdateTweenSize();

		float dist = Vector2.Distance( mCameraOffset, mDesiredOffset );
		// Step size grows with the remaining distance, so far targets close faster and the motion
		// slows as the offset arrives.
		mCameraOffset = Vector2.MoveTowards( mCameraOffset, mDesiredOffset, (Defines.CameraMoveSpeed + dist * Defines.CameraMoveDistCoff) * Time.deltaTime );
		Vector2 offset = mCameraOffset + mCameraShake;
		// Only y gets a lower bound after the shake is added; x can exceed the Move clamp by the
		// shake amount.
		offset.y = Mathf.Max( offset.y, -341f );
		// The offset is multiplied by the scale that SetCameraSize sets to 1/size. For example,
		// size 2 gives scale 0.5, so an x offset of 100 places the world at 50.
		mCameraWorld.localPosition = new Vector3( offset.x * mCameraWorld.localScale.x, offset.y * mCameraWorld.localScale.y, 0 );
	}

	/// <summary>
	/// Desired is set equal to the clamped current offset so the per-frame easing in Update does
	/// not pull a manual drag back.
	/// </summary>
	public void Move( Vector2 offset ) {
		mCameraOffset += offset;		
		mCameraOffset.x = Mathf.Clamp( mCameraOffset.x, -1686f, 1686f );
		mCameraOffset.y = Mathf.Clamp( mCameraOffset.y, -341f, 341f );
		mDesiredOffset = mCameraOffset;
	}

	/// <summary>
	/// The target is not clamped here, unlike Move. With immediately set, the position is written
	/// at once without the shake; Update adds the shake on the next frame.
	/// </summary>
	public void SetOffset( Vector2 offset, bool immediately = false ) {
		mDesiredOffset = offset;
		if ( immediately ) {
			mCameraOffset = offset;
			mCameraWorld.localPosition = new Vector3( mCameraOffset.x * mCameraWorld.localScale.x, mCameraOffset.y * mCameraWorld.localScale.y, 0 );
		}
	}

	/// <summary>
	/// Divides by the same bounds Move clamps to. An offset reached through Move therefore maps
	/// into -1..1; for example, x 843 gives 0.5.
	/// </summary>
	public Vector2 GetOffsetPercent() {
		return new Vector2( mCameraOffset.x / 1686f, mCameraOffset.y / 341f );
	}

	public void HeadInjury() {
		mState = State.HeadShot;
		mStateTime = Time.time;
	}

	public void Injury() {
		mState = State.BodyShot;
		mStateTime = Time.time;
	}

	public void HorseInjury() {
		mState = State.HorseShot;
		mStateTime = Time.time;
	}

	public void SetWave( bool value ) {
		mWave = value;
		mWaveIndex = 0;
		mStateTime = Time.time;
	}

	public bool GetWave() {
		return mWave;
	}

	public float GetCameraSize() {
		return mCameraSize;
	}

	/// <summary>
	/// size must be non-zero, because the scale is its reciprocal.
	/// </summary>
	public void SetCameraSize( float size ) {
		mCameraSize = size;
		mCameraWorld.localScale = new Vector3( 1 / mCameraSize, 1 / mCameraSize, 1 );
	}

	/// <summary>
	/// Tween starts from the current size; a zero length snaps at the next Update.
	/// </summary>
	public void SetCameraSize( float size, float length ) {
		mTweenTime = Time.time;
		mTweenStartSize = mCameraSize;
		mTweenEndSize = size;
		mTweenLength = length;
		mCallback = null;
	}

	/// <summary>
	/// Same as the two-argument overload, except that callback runs once, right after the final
	/// size is applied.
	/// </summary>
	public void SetCameraSize( float size, float length, EventDelegate callback ) {
		mTweenTime = Time.time;
		mTweenStartSize = mCameraSize;
		mTweenEndSize = size;
		mTweenLength = length;
		mCallback = callback;
	}

	/// <summary>
	/// The ray starts at the screen centre and reaches the clip-plane span, and it only tests
	/// colliders on the Enemy layer.
	/// </summary>
	public bool GetRaycastHit(){
		Ray ray = mCamera.ScreenPointToRay( new Vector3( Screen.width * 0.5f, Screen.height * 0.5f, 0 ) );
		LayerMask mask = (1 << LayerMask.NameToLayer( "Enemy" ));
		
		float depth = mCamera.farClipPlane - mCamera.nearClipPlane;
		return Physics.Raycast( ray, depth, mask );
	}

	public bool GetRaycastHit( out RaycastHit hitInfo ){
		Ray ray = mCamera.ScreenPointToRay( new Vector3( Screen.width * 0.5f, Screen.height * 0.5f, 0 ) );
		LayerMask mask = (1 << LayerMask.NameToLayer( "Enemy" ));
		
		float depth = mCamera.farClipPlane - mCamera.nearClipPlane;
		// RaycastAll does not return hits sorted by distance, so the loop below picks the nearest.
		RaycastHit[] hits = Physics.RaycastAll( ray, depth, mask );
		if(hits.Length==0){
			// When nothing is hit, hitInfo gets a default RaycastHit so the out parameter is
			// always assigned.
			hitInfo = new RaycastHit();
			return false;
		}
		RaycastHit tmpHit = hits[0];
		for(int i=1; i<hits.Length; i++){
			if(hits[i].distance < tmpHit.distance){
				tmpHit = hits[i];
			}
		}
		hitInfo = tmpHit;
		return true;
	}

	protected void UpdateTweenSize() {
		if( mTweenTime != 0 ) {
			// A zero length always takes this branch, so the division below never sees a zero
			// length.
			if( (Time.time - mTweenTime) >= mTweenLength ) {
				SetCameraSize( mTweenEndSize );
				mTweenTime = 0;
				if( mCallback != null ) {
					mCallback.Execute();
				}
			} else {
				// Linear interpolation between the start and end sizes. For example, start 1, end
				// 2, length 0.5 and 0.25s elapsed give ratio 0.5, which yields size 1.5.
				float ratio = (Time.time - mTweenTime) / mTweenLength;
				SetCameraSize( mTweenStartSize + ratio * (mTweenEndSize - mTweenStartSize) );
			}
		}
	}

	public void SetRadialValue( bool value ) {
		GetComponent< RadialBlur >().enabled = value;
	}

	public void UpdateHeadShot() {
		if( Time.time - mStateTime > HeadShotLength ) {
			mState = State.Normal;
			mCameraShake = Vector2.zero;
			return;
		}

		float ratio = (Time.time - mStateTime) / HeadShotLength;
		// BounceLogic rises from 0 to about 1, so the shake starts at the full -600 and settles to
		// 0 in a series of shrinking bounces over one second.
		mCameraShake.y = ( 1.0f - BounceLogic( ratio ) ) * HeadShotOffset;
	}

	public void UpdateBodyShot() {
		if( Time.time - mStateTime > BodyShotLength ) {
			mState = State.Normal;
			mCameraShake = Vector2.zero;
			return;
		}

		float ratio = (Time.time - mStateTime) / BodyShotLength;
		// The sine falls from 1 to 0, so y starts at -300 and eases back to 0 over half a second.
		mCameraShake.y = Mathf.Sin( Mathf.PI / 2 * ( 1.0f - ratio ) ) * BodyShotOffset;
	}

	public void UpdateHorseShot() {
		if( Time.time - mStateTime > HorseShotLength ) {
			mState = State.Normal;
			mCameraShake = Vector2.zero;
			return;
		}

		// The ratio counts HorseShakePeriod units rather than the whole length. The sine therefore
		// repeats every 0.6s, dipping to -100 about two and a half times within 1.5s.
		float ratio = (Time.time - mStateTime) / HorseShakePeriod;
		mCameraShake.y = Mathf.Sin( Mathf.PI / 2 * ratio ) * HorseShotOffset;
	}

	public void UpdateShake() {
		// Each time a new whole ShakePeriod step is reached, a fresh random target within radius
		// 50 is picked. Its z component is dropped when it is stored as a Vector2.
		int tempWaveIndex = (int)((Time.time - mStateTime) / ShakePeriod);
		if( tempWaveIndex > mWaveIndex ) {
			mWavePoint = Random.insideUnitSphere * ShakeIntensity;
			mWaveIndex = tempWaveIndex;
		}
		// The shake moves at 500 units per second toward the target, so it may not reach a target
		// before the next one is chosen.
		mCameraShake = Vector2.MoveTowards( mCameraShake, mWavePoint, 1000.0f / 2.0f * Time.deltaTime );	
	}

	/// <summary>
	/// A piecewise quadratic curve that maps 0..1 to 0..1 with shrinking bounces. For example, val
	/// 0 gives 0, and val 1 gives 7.5625·0.0454546² + 0.984375 ≈ 1.
	/// </summary>
	private float BounceLogic(float val) {
		if(val < 0.363636f) //0.363636 = (1/ 2.75)
		{
			val = (7.5625f * val * val);
		}
		else if(val < 0.727272f)        //0.727272 = (2 / 2.75)
		{
			float shrinkVal = 7.5625f;
			float sVal = val - 0.545454f;
			val = sVal;
			val =  (shrinkVal * sVal * val + 0.75f);
		}
		else if(val < 0.90909f)        //0.90909 = (2.5 / 2.75)
		{
			float shrinkVal = 7.5625f;
			float sVal = val - 0.818181f;
			val = sVal;
			val = (shrinkVal * sVal * val + 0.9375f);
		}
		else
		{
			float shrinkVal = 7.5625f;
			float sVal = val - 0.9545454f;
			val = sVal;
			val = (shrinkVal * sVal * val + 0.984375f);
		}
		return val;
	}
}
