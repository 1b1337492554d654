/*
 * Assembles an enemy's visuals from parts and drives a few of their state changes. Body, arm,
 * helmet and face parts go into humanoid slots and switch the image to humanoid mode, while a
 * non-humanoid model goes under mNormal; GetPosition picks its anchor from that mode. A private
 * StateMachine, ticked in Update, runs the rider's free fall once FallCropper starts it.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class EnemyImage : MonoBehaviour
{
	public Shader ImageShader;

	private bool mHumanoid = false;

	[SerializeField]
	private Transform mRider;
	[SerializeField]
	private Transform mBody;
	[SerializeField]
	private Transform mArm;

	[SerializeField]
	private Transform mHead;
	[SerializeField]
	private Transform mHeadHelmet;
	[SerializeField]
	private Transform mHeadFace;

	[SerializeField]
	private Transform mWeapon;

	[SerializeField]
	private UISprite mArrowGlow;

	[SerializeField]
	private Transform mNormal;

	private Transform mFaceAttack;
	private Transform mFaceInjury;

	private StateMachine mStateMachine = new StateMachine();

	void Update ()
	{
		mStateMachine.Update ();
	}


	public void AddBody (GameObject avatar)
	{
		setHumanoid ();

		SetShader (avatar);

		GameUtility.SetParent (avatar.transform, mBody);
	}

	public void AddArm (GameObject avatar)
	{
		setHumanoid ();

		SetShader (avatar);

		GameUtility.SetParent (avatar.transform, mArm);
	}

	public void AddHelmet (GameObject avatar)
	{
		setHumanoid ();

		SetShader (avatar);

		GameUtility.SetParent (avatar.transform, mHeadHelmet);
	}

	/// <summary>
	/// The normal face starts visible and the injury face hidden; InjuryFace swaps them later.
	/// </summary>
	public void AddFace (GameObject normal, GameObject injury)
	{
		setHumanoid ();

		SetShader (normal);
		SetShader (injury);

		GameUtility.SetParent (normal.transform, mHeadFace);
		GameUtility.SetParent (injury.transform, mHeadFace);

		mFaceAttack = normal.transform;
		mFaceInjury = injury.transform;

		mFaceAttack.gameObject.SetActive (true);
		mFaceInjury.gameObject.SetActive (false);
	}

	public void AddWeapon (GameObject weapon)
	{
		SetShader (weapon);
		GameUtility.SetParent (weapon.transform, mWeapon);
	}

	public void AddNormal (GameObject normal)
	{
		// If the model has a child named Shadow, its texture is replaced by the shared mount
		// shadow texture.
		Transform shadow = normal.transform.Find ("Shadow");
		if (shadow != null) {
			shadow.GetComponent<UITexture> ().mainTexture = Resources.Load ("Objects/Mounts/Textures/Mount_Shadow", typeof(Texture)) as Texture;
		}

		SetShader (normal);
		GameUtility.SetParent (normal.transform, mNormal);
	}

	/// <summary>
	/// Non-humanoid images use the first child under mNormal, so AddNormal must have added a model
	/// before this is called.
	/// </summary>
	public Vector3 GetPosition ()
	{
		if (mHumanoid) {
			return transform.position;
		} else {
			return mNormal.GetChild (0).position;
		}
	}

	public void SetRider (Transform trans)
	{
		mRider = trans;
	}

	public void SetArrowGlow (bool value, Color col)
	{
		mArrowGlow.gameObject.SetActive (value);
		mArrowGlow.color = col;
	}

	public bool IsHumanoid ()
	{
		return mHumanoid;
	}

	/// <summary>
	/// Does nothing until AddFace has run on a humanoid image. True swaps to the injury face and
	/// moves and tilts the head by the values in Defines; false restores zero position and identity
	/// rotation.
	/// </summary>
	public void InjuryFace (bool value)
	{
		if (mHumanoid && mFaceAttack != null) {
			mFaceAttack.gameObject.SetActive (!value);
			mFaceInjury.gameObject.SetActive (value);
			mHead.localPosition = value ? Defines.InjuryHeadPosition : Vector3.zero;
			mHead.localRotation = value ? Defines.InjuryHeadRotate : Quaternion.identity;
		}
	}

	public void FallCropper ()
	{
		if (mRider != null) {
			// The rider is reparented to this object before falling, so the fall and the 0.6
			// second turn to 90 degrees act on it apart from its former parent.
			GameUtility.SetParent (mRider, transform);

			mStateMachine.PushState (Movement.FreeFall (mRider.gameObject, new Vector3 (-2100, 800, 0), 0.6f, new Vector3 (0, -2222, 0)));

			TweenRotation roate = TweenRotation.Begin (mRider.gameObject, 0.6f, Quaternion.Euler (new Vector3 (0f, 0f, 90f)));
			roate.ignoreTimeScale = false;
		}
	}

	/// <summary>
	/// The flag never returns to false. mRider must already be assigned, because the first humanoid
	/// part activates it.
	/// </summary>
	void setHumanoid ()
	{
		if (!mHumanoid) {
			mHumanoid = true;

			mRider.gameObject.SetActive (true);
		}
	}

	void SetShader (GameObject go)
	{
	}
}
