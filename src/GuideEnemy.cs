/*
 * Tutorial target that wraps an instantiated EnemyObject. It tracks life from 100 down to 0 and
 * relays damage display, hit sounds, movement tweens and the injury face. Guide creates it and
 * calls Initialize, then drives it from lesson states with Enter, MoveTo and FullHealth.
 * ShowDamage runs on hits, and IsAlive ends the combat lesson.
 */
using System;
using UnityEngine;

using DataStructure;

public class GuideEnemy : MonoBehaviour 
{
	private	EnemyObject mEnemyObject;
	private const uint MAX_LIFE = 100u;
	private uint mLife = 0;
	private float mInjuryFaceTime = 0f;
	private const bool IS_FEMALE = false;

	public void Update ()
	{
		// ShowDamage sets a deadline 0.5 s ahead; once Time.time passes it the injury face is
		// removed and the deadline reset to 0, meaning none pending.
		if( mInjuryFaceTime > 0f && Time.time > mInjuryFaceTime )
		{
			mEnemyObject.Image.InjuryFace (false);
			mInjuryFaceTime = 0f;
		}
	}
	public void Initialize()
	{
		// create object
		mEnemyObject = (GameObject.Instantiate( Resources.Load("Objects/Game/Enemy/EnemyObject") ) as GameObject).GetComponent<EnemyObject>();
		// Parented under the Guide camera, so Guide must have its camera set before this runs.
		GameUtility.SetParent(mEnemyObject.gameObject.transform,SingletonMonoBehavior<Guide>.Instance.Camera.transform);

		// create collision
		GameObject collection = new GameObject("Collision");
		GameUtility.SetParent (collection.transform,mEnemyObject.transform);
		mEnemyObject.CollectionColliders (Resources.Load("Objects/Game/Collision/CollisionHuman") as GameObject );
		mEnemyObject.CollectionColliders (Resources.Load("Objects/Game/Collision/CollisionHorse") as GameObject );
		// Hidden until Enter.
		mEnemyObject.gameObject.SetActive(false);

        // hit point
        mEnemyObject.HitPointIndicator.SetName("小恶魔");
	    mLife = MAX_LIFE;
		mEnemyObject.HitPointIndicator.SetMaxLife( MAX_LIFE );
	}
	public EnemyObject GetObject()
	{
		return mEnemyObject;
	}
	public void FullHealth()
	{
		mLife = MAX_LIFE;
		mEnemyObject.HitPointIndicator.SetLife(mLife);
	}
	public bool IsAlive()
	{
		return mLife != 0u;
	}
	public void Enter()
	{
		mEnemyObject.gameObject.SetActive (true);
		mEnemyObject.gameObject.transform.localPosition = new Vector3 (-1024f, 0f, 0f);
		// Slides in from x -1024 to 0 over 1 s. ignoreTimeScale is false, so the tween follows
		// Time.timeScale.
		TweenPosition.Begin(mEnemyObject.gameObject, 1f, new Vector3(0f, 0f, 0f)).ignoreTimeScale = false;
	}
	public void MoveTo( Vector3 dest,float duration)
	{
		TweenPosition.Begin(mEnemyObject.gameObject, duration, dest);	
	}
	public Int16 HasCollision( Collider collider )
	{
		return	mEnemyObject.HasCollision( collider );
	}
	public void ShowDamage( ShootInfo shootInfo,HitInfo hitInfo,GameDamage damage)
	{
		mEnemyObject.ShowDamage(shootInfo, hitInfo, damage);
		mEnemyObject.FloatText.ShowFloatDamage(damage.mDamage, 0);
		mEnemyObject.PlayArrowEffect(shootInfo.mArrow,damage.mScreenTime);
		mInjuryFaceTime = Time.time + 0.5f;
		mEnemyObject.Image.InjuryFace (true);

		// Unsigned life is floored at 0 instead of wrapping. Example: 100 with 30 damage gives 70;
		// with 120 damage it gives 0.
		if (mLife > damage.mDamage)
			mLife -= damage.mDamage;
		else
		{
			mLife = 0u;
		}

		// A lethal hit plays only the death sound; a layer outside the four listed plays nothing.
		PlayHitSound ( hitInfo.mHitLayer,mLife == 0u);

		mEnemyObject.HitPointIndicator.SetLife(mLife);
	}
	public void PlayHitSound(Int16 layer,bool isDie)
	{
		if (isDie)
		{
			GameUtility.PlaySound(Resources.Load("Sounds/wav/male_die") as AudioClip, false, gameObject);
		}
		else
		{
			if (layer == (Int16)Defines.PlayerLayer.CHARACTER_HEAD)
			{
				GameUtility.PlaySound(Resources.Load("Sounds/wav/male_hit_head") as AudioClip, false, gameObject);
			}
			else if (layer == (Int16)Defines.PlayerLayer.CHARACTER_BODY)
			{
				GameUtility.PlaySound(Resources.Load("Sounds/wav/male_hit_body") as AudioClip, false, gameObject);
			}
			else if (layer == (Int16)Defines.PlayerLayer.MOUNT_HEAD)
			{
				GameUtility.PlaySound(Resources.Load("Sounds/wav/horse_hit_head") as AudioClip, false, gameObject);
			}
			else if (layer == (Int16)Defines.PlayerLayer.MOUNT_BODY)
			{
				GameUtility.PlaySound(Resources.Load("Sounds/wav/horse_hit_body") as AudioClip, false, gameObject);
			}
		}
	}
	public bool IsLeftOut(float cameraX)
	{
		// The enemy's x plus the camera x is compared to 1024. Example: 500 + 600 = 1100, which is
		// beyond 1024, so true.
		if( mEnemyObject.transform.localPosition.x + cameraX > 1024f )
			return true;
		return false;
	}
	public bool IsRightOut(float cameraX)
	{
		if( mEnemyObject.transform.localPosition.x + cameraX < -1024f )
			return true;
		return false;
	}
	public void FallCropper()
	{
		mEnemyObject.Image.FallCropper();
		mEnemyObject.Image.InjuryFace(true);
		mEnemyObject.FallCropper ();
	}
}
