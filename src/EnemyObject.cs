/*
 * Per-enemy hub that ties an enemy's image, effects, floating text and hit-point bar to the
 * GameEnemy encounter it belongs to. Colliders are copied from resource children whose names carry
 * a CollisionLayer suffix, grouped by layer number, switched on per layer and looked up on hits.
 * Hits go out through OnGettingHit, and skill data from SkillDataManager is turned into
 * EnemyEffect calls. Disappear plays the mirror effect, whose end callback removes the enemy from
 * its encounter and the spawner.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds one collision layer number and every collider copied for it; Layer stays -1 until
/// CollectionColliders sets it.
/// </summary>
[System.Serializable]
public class EnemyObjectCollider
{
	public int Layer = -1;
	public List<Collider> Colliders = new List<Collider> ();
}

public class EnemyObject : MonoBehaviour
{
	[SerializeField]
	public HitPointIndicator HPIndicator;
	[SerializeField]
	private EnemyImage mImage;

	[SerializeField]
	private EnemyEffect mEffect;

	[SerializeField]
	private FloatText	mFloatText;

	[SerializeField]
	[HideInInspector]
	private GameEnemy	mTarget;

	[SerializeField]
	[HideInInspector]
	private Transform	mColliderRoot;

	[SerializeField]
	[HideInInspector]
	private List<EnemyObjectCollider> mColliders = new List<EnemyObjectCollider> ();

	[SerializeField]
	[HideInInspector]
	private bool		mLockPosition;

	public delegate void GettingHitHandler (DataStructure.ShootInfo shootInfo, DataStructure.HitInfo hitInfo, DataStructure.GameDamage damage);

	public event GettingHitHandler OnGettingHit;

	public delegate void FallCropperHandler ();
	
	public event FallCropperHandler OnFallCropper;

	public GameEnemy Target {
		get {
			return mTarget;
		}
		set {
			mTarget = value;
		}
	}

	/// <summary>
	/// Setting true snaps local x to 0 and disables the TweenPosition, so no running shift tween
	/// pulls the enemy away. Setting false only clears the flag, and EnemyShift's Update starts
	/// shifting again.
	/// </summary>
	public bool LockPosition {
		get {
			return mLockPosition;
		}
		set {
			mLockPosition = value;

			if (mLockPosition) {
				Vector3 pos = gameObject.transform.localPosition;
				pos.x = 0f;
				gameObject.transform.localPosition = pos;
				gameObject.GetComponent<TweenPosition> ().enabled = false;
			}
		}
	}

	public EnemyImage Image {
		get {
			return mImage;
		}
	}

	public EnemyEffect Effect {
		get {
			return mEffect;
		}
	}

	public FloatText FloatText {
		get {
			return mFloatText;
		}
	}

	public HitPointIndicator HitPointIndicator {
		get {
			return HPIndicator;
		}
	}

	/// <summary>
	/// Applies the same x snap and tween stop as locking, then hides the combo markers and the
	/// hit-point bar. mLockPosition is left as it was.
	/// </summary>
	public void Reset ()
	{
		Vector3 pos = gameObject.transform.localPosition;
		pos.x = 0f;
		gameObject.transform.localPosition = pos;

		mEffect.ClearCombo ();
		HPIndicator.gameObject.SetActive (false);
		gameObject.GetComponent<TweenPosition> ().enabled = false;
	}

	/// <summary>
	/// The Collision child is looked up once and cached. For "CollisionLayer2", start is 14 and the
	/// suffix "2" gives layer 2; "ArmCollisionLayer12" gives 12. An empty or non-numeric suffix
	/// makes short.Parse throw. Each call appends new copies, so a second call with the same
	/// resource doubles every group.
	/// </summary>
	public void CollectionColliders (GameObject resource)
	{
		if (mColliderRoot == null) {
			mColliderRoot = transform.Find ("Collision");
		}

		for (int i = 0; i < resource.transform.childCount; i++) {
			GameObject child = resource.transform.GetChild (i).gameObject;
			if (child.name.Contains ("CollisionLayer")) {
				int start = child.name.IndexOf ("CollisionLayer") + "CollisionLayer".Length;
				int length = child.name.Length - start;
				short layer = short.Parse (child.name.Substring (start, length));

				var copy = Instantiate (child) as GameObject;
				GameUtility.SetParent (copy.transform, mColliderRoot.transform);

				Collider origin = copy.GetComponent<Collider> ();

				bool addColliders = false;
				foreach (EnemyObjectCollider item in mColliders) {
					if (item.Layer == layer) {
						item.Colliders.Add (origin);
						addColliders = true;
						break;
					}
				}

				if (!addColliders) {
					EnemyObjectCollider collider = new EnemyObjectCollider ();
					collider.Layer = layer;
					collider.Colliders.Add (origin);

					mColliders.Add (collider);
				}
			}
		}
	}

	/// <summary>
	/// Listed layers are enabled and all others disabled by deactivating each collider's
	/// GameObject. An empty list disables every layer.
	/// </summary>
	public void SetCollisonLayerEnable (short[] list)
	{
		foreach (EnemyObjectCollider collider in mColliders) {
			bool enable = false;
			foreach (short l in list) {
				if (l == collider.Layer) {
					enable = true;
					break;
				}
			}

			foreach (Collider part in collider.Colliders) {
				part.gameObject.SetActive (enable);
			}
		}
	}

	/// <summary>
	/// Returns the layer of the first group that holds this collider. It returns -1 for an inactive
	/// collider, which includes every collider on a layer switched off by SetCollisonLayerEnable,
	/// and for a collider in no group.
	/// </summary>
	public short HasCollision (Collider collider)
	{
		if (collider.gameObject.activeSelf) {
			foreach (EnemyObjectCollider cc in mColliders) {
				if (cc.Colliders.Contains (collider)) {
					return (short)cc.Layer;
				}
			}
		}
	
		return -1;
	}

	public void ShowDamage (DataStructure.ShootInfo shootInfo, DataStructure.HitInfo hitInfo, DataStructure.GameDamage damage)
	{
		if (OnGettingHit != null) {
			OnGettingHit (shootInfo, hitInfo, damage);
		}
	}

	/// <summary>
	/// An arrow of 0 plays nothing, and so do skills of other subtypes. Each elemental arrow plays
	/// its hit burst, then a debuff lasting length.
	/// </summary>
	public void PlayArrowEffect (ushort arrow, float length)
	{
		if (arrow != 0) {
			DataStructure.SkillData skill = SkillDataManager.GetData (arrow);

			if (skill.mSubTypes == (ushort)SkillDataManager.SubType.IceArrow) {
				mEffect.EffectIceHit ();
				mEffect.EffectIceDebuff (length);
			} else if (skill.mSubTypes == (ushort)SkillDataManager.SubType.FIreArrow) {
				mEffect.EffectFireHit ();
				mEffect.EffectFireDebuff (length);
			} else if (skill.mSubTypes == (ushort)SkillDataManager.SubType.PoisonArrow) {
				mEffect.EffectPoisonHit ();
				mEffect.EffectPoisonDebuff (length);
			}
		}
	}

	public void PlayItemEffect (ushort itemKind)
	{
		DataStructure.SkillData skill = SkillDataManager.GetData (itemKind);

		if (skill.mSubTypes == (ushort)SkillDataManager.SubType.Food) {
			mEffect.EffectItemHealth ();
		} else if (skill.mSubTypes == (ushort)SkillDataManager.SubType.Ship) {
			// The ship effect takes its length from the first custom data value; the shower below
			// takes the second.
			mEffect.EffectItemShip (skill.mCustomData [0]);
		} else if (skill.mSubTypes == (ushort)SkillDataManager.SubType.Mirror) {
			mEffect.EffectItemMirror (null);
		} else if (skill.mSubTypes == (ushort)SkillDataManager.SubType.Shower) {
			mEffect.EffectItemShower (skill.mCustomData [1]);
		}
	}

	public void FallCropper ()
	{
		mEffect.gameObject.SetActive (false);

		var t = TweenPosition.Begin (gameObject, 0.6f, new Vector3 (800, 0f, 0f));
		t.ignoreTimeScale = false;
	}

	public void WinLeft ()
	{
		var t = TweenPosition.Begin (gameObject, 1.5f, new Vector3 (1300, 0f, 0f));
		t.ignoreTimeScale = false;
	}



	public void Disappear ()
	{
		// The effect is parented under mEffect, so the image's world position is converted into
		// mEffect's local space. Scaling by BodySize on x and y only happens when a PlayerBase
		// child exists.
		var effect = mEffect.EffectItemMirror (new EventDelegate (OnDisappearEnd));
		var player = GetComponentInChildren<PlayerBase> ();
		if (player != null) {
			effect.transform.localScale = new Vector3 (effect.transform.localScale.x * player.BodySize, effect.transform.localScale.y * player.BodySize, effect.transform.localScale.z);
			effect.transform.localPosition = mEffect.transform.InverseTransformPoint (Image.GetPosition ());
		}

		// The image fades out over 0.2 seconds while the mirror animation plays; OnDisappearEnd
		// runs from that animation's onFinished.
		TweenAlpha.Begin (Image.gameObject, 0.2f, 0f);
	}

	public void OnDisappearEnd ()
	{	
		//从遭遇战的列表中移除此敌人
		mTarget.RemoveObject (this);

		//从场景中删除敌人
		GameSpawner.GetInstance ().Remove (this);
		// Unity defers the destroy until the end of the frame, so the code below still runs with
		// mTarget intact.
		Destroy (gameObject);

		//如果遭遇战的敌人已经全部消灭
		if (mTarget.GetObjectCount () == 0) {
			//从遭遇战中移除遭遇战
			SingletonMonoBehavior<Game>.Instance.RemoveEnemy (mTarget.GetID ());

			//把遭遇战删除掉，因为他的Update可能还会执行
			Destroy (mTarget.gameObject);
		}
	}
}
