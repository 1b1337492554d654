/*
 * Subscribes to the owner's OnGettingHit and picks hit, headshot, stun and injury effects from the
 * hit layer and the arrow's skill subtype, also forwarding body and head hits to the boss's injury
 * flash.
 */
using UnityEngine;
using DataStructure;

public class ZiYaDamageShow : MonoBehaviour
{
	EnemyObject mOwner;
	
	void Start()
	{
		mOwner = transform.parent.GetComponent<EnemyObject>();
		
		if(mOwner != null)
		{
			mOwner.OnGettingHit += ShowDamage;
		}
	}

	public void ShowDamage(ShootInfo shootInfo, HitInfo hitInfo, GameDamage damage)
	{
		if(shootInfo != null && hitInfo != null)
		{
			bool isMagic = false;
			
			// A nonzero mArrow is looked up as a skill; the ShakeArrow subtype counts as magic and
			// stuns the boss even off the head.
			if(shootInfo.mArrow != 0)
			{
				SkillData skillData = SkillDataManager.GetData(shootInfo.mArrow);
				if(skillData.mSubTypes == (int)SkillDataManager.SubType.ShakeArrow)
				{
					isMagic = true;
				}
			}
			
			// Tent hits share the headshot effect with head hits.
			if(hitInfo.mHitLayer == (int)Defines.ZiYaLayer.Head || hitInfo.mHitLayer == (int)Defines.ZiYaLayer.Tent)
			{
				mOwner.Effect.HeadShot((Vector3)hitInfo.mPoint);
			}
			else
			{
				mOwner.Effect.Hit((Vector3)hitInfo.mPoint);
			}
			
			if(hitInfo.mHitLayer == (int)Defines.ZiYaLayer.Head || isMagic == true)
			{
				mOwner.Effect.Stun(new Vector3(12, 220, 0));
			}

			if(hitInfo.mHitLayer == (int)Defines.ZiYaLayer.Body || hitInfo.mHitLayer == (int)Defines.ZiYaLayer.Head)
			{
				// Body and head hits make the boss flinch; tent hits play a headshot
				// effect only.
				mOwner.GetComponentInChildren<ZiYa>().Injury();
			}
			
			mOwner.Effect.Injury((Vector3)hitInfo.mPoint);
		}
		else
		{
			// Without shot or hit info, a plain hit and injury play at the zero vector, with no
			// stun or flash.
			mOwner.Effect.Hit(Vector3.zero);
			mOwner.Effect.Injury(Vector3.zero);
		}
	}
}
