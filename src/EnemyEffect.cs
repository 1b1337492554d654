/*
 * Spawns short sprite-animation effects on an enemy. Each public effect method loads a prefab from
 * Resources, parents the copy under this object, places it and passes its UISpriteAnimation to
 * SetSpriteAnimation. That helper decides whether the effect cleans itself up: finite or
 * non-looping animations get OnSpriteAnimColonedFinished, which hides, resets and destroys them,
 * while a zero-length loop is left running. The two combo sprites are serialized children that are
 * only shown and hidden.
 */
using UnityEngine;

public class EnemyEffect : MonoBehaviour
{
	[SerializeField]
	private UISprite mComboInjury;

	[SerializeField]
	private UISprite mComboPoint;

	/// <summary>
	/// Shared by every spawned effect. It works on UISpriteAnimation.current, the animation whose
	/// onFinished list is running, so one handler can destroy whichever effect just ended.
	/// </summary>
	public void OnSpriteAnimColonedFinished ()
	{
		UISpriteAnimation.current.gameObject.SetActive (false);
		UISpriteAnimation.current.GetComponent<UISpriteAnimation> ().Reset ();
		Destroy (UISpriteAnimation.current.gameObject);
	}

	/// <summary>
	/// EnemyObject.Reset calls this, so a reset enemy starts with both combo markers hidden.
	/// </summary>
	public void ClearCombo ()
	{
		mComboPoint.gameObject.SetActive (false);
		mComboInjury.gameObject.SetActive (false);
	}

	/// <summary>
	/// Only the point sprite moves to the given position; the injury sprite keeps the placement it
	/// already has.
	/// </summary>
	public void Combo (Vector3 point)
	{
		mComboPoint.gameObject.SetActive (true);
		mComboPoint.transform.localPosition = point;
		mComboInjury.gameObject.SetActive (true);
	}

	public void Stun (Vector3 point)
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/Stun")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		effect.transform.localPosition = point;
		// A nonzero length with loop true still passes the cleanup test in SetSpriteAnimation, so
		// the stun effect gets the destroy handler.
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), true, 3.0f);
	}

	public void HeadShot (Vector3 point)
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/HeadShot")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		effect.transform.localPosition = point;
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), false);
	}

	public void MountStun (Vector3 point)
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/MountStun")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		effect.transform.localPosition = point;
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), true, 3.0f);
	}

	public void Injury (Vector3 point)
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/Injury")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		// The injury effect is drawn at a fixed offset from the hit point: a point of (0,0,0) puts
		// it at (-160,31,0).
		effect.transform.localPosition = point + new Vector3 (-160, 31f, 0);
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), false);
	}


	public void Hit (Vector3 point)
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/Hit")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		effect.transform.localPosition = point;
		// Mirrors the hit effect horizontally at random. The x scale is 1 when the draw is above
		// zero and -1 otherwise, so each side comes up about half the time.
		effect.transform.localScale = new Vector3 (Random.Range (-1f, 1f) > 0 ? 1 : -1, 1, 1);
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), false);
	}



	/// <summary>
	/// Returns the spawned effect so the caller can scale and place it, since no position is set
	/// here. endCallback goes into onFinished ahead of the cleanup handler.
	/// </summary>
	public GameObject EffectItemMirror (EventDelegate endCallback)
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/ItemMirror")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), false, 0, endCallback);

		return effect;
	}

	public void EffectIceHit ()
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/HitIce")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), false);
	}

	public void EffectIceDebuff (float length)
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/DebuffIce")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		// With length 0 this becomes a zero-length loop, which SetSpriteAnimation leaves without a
		// cleanup handler.
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), true, length);
	}

	public void EffectFireHit ()
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/HitFire")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), false);
	}
	
	public void EffectFireDebuff (float length)
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/DebuffFire")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), true, length);
	}

	public void EffectPoisonHit ()
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/HitPoison")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), false);
	}

	public void EffectPoisonDebuff (float length)
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/DebuffPoison")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), true, length);
	}



	public void EffectItemHealth ()
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/ItemHealth")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), false);
	}

	public void EffectItemShip (float length)
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/ItemShip")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), true, length);
	}

	public void EffectItemShower (float length)
	{
		GameObject effect = Instantiate (Resources.Load ("Objects/Game/Effect/ItemShower")) as GameObject;
		GameUtility.SetParent (effect.transform, transform);
		SetSpriteAnimation (effect.GetComponent<UISpriteAnimation> (), true, length);
	}



	/// <summary>
	/// A missing animation component is ignored, and the spawned object is left unconfigured. The
	/// cleanup test passes when length is nonzero or loop is false: (loop true, 3) and (loop false,
	/// 0) both register the destroy handler, while (loop true, 0) registers nothing and drops cb as
	/// well. When both are registered, cb is added first, so it comes before the destroy handler in
	/// onFinished.
	/// </summary>
	void SetSpriteAnimation (UISpriteAnimation effect, bool loop, float length = 0f, EventDelegate cb = null)
	{
		if (effect == null) {
			return;
		}

		effect.loop = loop;
		effect.length = length;

		if (effect.length != 0f || !effect.loop) {

			if (cb != null) {
				effect.onFinished.Add (cb);
			}

			effect.onFinished.Add (new EventDelegate (OnSpriteAnimColonedFinished));
		}
	}
}
