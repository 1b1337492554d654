/*
 * Applies the outcome of one flying arrow once its flight visual finishes. SetInfo stores the
 * shot, hit, damage, kill and splash results, and on its first call hooks OnArrowEnd to whichever
 * flight driver the object carries. When the flight ends, OnArrowEnd branches on mOut. When true,
 * it damages, kills or mirrors enemies known to Game. When false, it plays death or injury
 * feedback for the local player. It then notifies Guide and destroys the arrow object.
 */
using System.Collections.Generic;
using UnityEngine;

using DataStructure;

public class GameArrowFly : MonoBehaviour 
{
    private bool mOut = false;
    private ShootInfo mShootInfo;
    private HitInfo mHitInfo = null;
    private GameDamage mDamage;
    private bool mKill;
    private List<GameSplashDamage> mSplashDamages = null;
    private Collider mHitCollider = null;
    private bool mInitialized = false;

    /// <summary>
    /// Results are overwritten on every call, but the end callback is registered only once;
    /// mInitialized keeps a reused object from calling OnArrowEnd several times per flight.
    /// </summary>
    public void SetInfo(bool isOut, ShootInfo shootInfo, HitInfo hitInfo, GameDamage damage, bool kill, List<GameSplashDamage> splashDamages = null)
    {
        mOut = isOut;
        mShootInfo = shootInfo;
        mHitInfo = hitInfo;
        mDamage = damage;
        mKill = kill;
        mSplashDamages = splashDamages;

        if (!mInitialized)
        {
            UITweener tween = GetComponent<UITweener>();
            UISpriteAnimation anim = GetComponent<UISpriteAnimation>();
            Projectile bullet = GetComponent<Projectile>();
            // Only one driver is hooked, checked in the order tween, sprite animation, projectile;
            // with none present OnArrowEnd is never called from here.
            if (tween != null)
            {
                tween.onFinished.Add(new EventDelegate(OnArrowEnd));
            }
            else if (anim != null)
            {
                anim.onFinished.Add(new EventDelegate(OnArrowEnd));
            }
            else if (bullet != null)
            {
                bullet.SetFlyEndCallback(OnArrowEndWithObj);
            }
            mInitialized = true;
        }
    }

    public void SetHitCollider(Collider collider)
    {
        mHitCollider = collider;
    }

    /// <summary>
    /// Adapter whose signature matches the Projectile fly-end callback; the object argument is
    /// ignored.
    /// </summary>
    public void OnArrowEndWithObj(object obj)
    {
        OnArrowEnd();
    }

    public void OnArrowEnd()
    {
        // Without a Game instance no results are applied, but the guide is still notified and the
        // arrow is still destroyed.
        if (SingletonMonoBehavior<Game>.Instance != null)
        {
            if (mOut)
            {
                OnArrowOutEnd();
            }
            else
            {
                OnArrowInEnd();
            }
        }

        if (SingletonMonoBehavior<Guide>.Instance != null && mOut && mShootInfo.mIsHit)
        {
            SingletonMonoBehavior<Guide>.Instance.OnArrowOutHit(mShootInfo, mHitInfo, mDamage);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// A hit enemy is looked up by ID first, so an ID Game no longer holds is skipped rather than
    /// failing in GetEnemy.
    /// </summary>
    private void OnArrowOutEnd()
    {
        if (mShootInfo.mIsHit && mHitInfo != null)
        {
            if (mKill)
            {
                if (SingletonMonoBehavior<Game>.Instance.GetEnemies().ContainsKey(mHitInfo.mHitID))
                {
                    SingletonMonoBehavior<Game>.Instance.EnemyDie(mHitInfo.mHitID);
                }
            }
            else
            {
                if (SingletonMonoBehavior<Game>.Instance.GetEnemies().ContainsKey(mHitInfo.mHitID))
                {
                    GameEnemy enemy = SingletonMonoBehavior<Game>.Instance.GetEnemy(mHitInfo.mHitID);
                    // A normal hit first clears the mirror on the struck collider and then shows
                    // damage; a mirror hit only marks the mirror on that collider.
                    if (!mHitInfo.mIsHitMirror)
                    {
                        enemy.ClearMirror(mHitCollider);
                        enemy.ShowDamage(mShootInfo, mHitInfo, mDamage);
                    }
                    else
                    {
                        enemy.HitMirror(mHitCollider);
                    }
                }
            }
        }

        // Splash entries are processed even when the main shot missed; each one either kills its
        // target or shows damage with no shot or hit info.
        if (mSplashDamages != null)
        {
            foreach (var info in mSplashDamages)
            {
                if (info.mIsKill)
                {
                    if (SingletonMonoBehavior<Game>.Instance.GetEnemies().ContainsKey(info.mPlayerID))
                    {
                        SingletonMonoBehavior<Game>.Instance.EnemyDie(info.mPlayerID);
                    }
                }
                else
                {
                    if (SingletonMonoBehavior<Game>.Instance.GetEnemies().ContainsKey(info.mPlayerID))
                    {
                        GameEnemy enemy = SingletonMonoBehavior<Game>.Instance.GetEnemy(info.mPlayerID);
                        enemy.ShowDamage(null, null, info.mDamage);
                    }
                }
            }
        }

        if (mShootInfo.mArrow == (uint)Defines.HuntSkill.HS_SPLASH_ARROW)
        {
            SingletonMonoBehavior<Game>.Instance.Effect.PlayerArrowSplash();
        }
    }

    /// <summary>
    /// Feedback for arrows aimed at the local player; a miss does nothing.
    /// </summary>
    private void OnArrowInEnd()
    {
        if (mShootInfo.mIsHit)
        {
            // A killing shot always uses head feedback regardless of the hit layer, then reports
            // the death to Game.
            if (mKill)
            {
                SingletonMonoBehavior<Game>.Instance.Effect.PlayInjuryEffect(true);
                SingletonMonoBehavior<Game>.Instance.Camera.HeadInjury();
                SingletonMonoBehavior<Game>.Instance.OnLocalDiedHit();
            }
            else
            {
                // A non-lethal hit plays feedback only when the hit ID is the local player's ID.
                if (mHitInfo != null && mHitInfo.mHitID == LocalUser.GameRoom.GetLocalPlayerID())
                {
                    SingletonMonoBehavior<Game>.Instance.GamePlayer.ShowDamage(mHitInfo, mDamage);
                    bool isHead = false;
                    // Arrow 0 skips the skill lookup; a skill with the ShakeArrow subtype
                    // forces head-injury feedback.
                    if (mShootInfo.mArrow != 0)
                    {
                        DataStructure.SkillData skill = SkillDataManager.GetData(mShootInfo.mArrow);
                        if (skill.mSubTypes == (uint)SkillDataManager.SubType.ShakeArrow)
                        {
                            isHead = true;
                        }
                    }

                    if (mHitInfo.mHitLayer == (uint)Defines.PlayerLayer.CHARACTER_HEAD || isHead)
                    {
                        SingletonMonoBehavior<Game>.Instance.Camera.HeadInjury();
                    }
                    else if (mHitInfo.mHitLayer == (uint)Defines.PlayerLayer.MOUNT_HEAD)
                    {
                        // These arguments equal GameCamera's own default horse-shot duration,
                        // frequency and offset, giving 2.5 shake cycles of amplitude -100.
                        SingletonMonoBehavior<Game>.Instance.Camera.HorseInjury(1.5f, 1.6666666f, -100.0f);
                    }
                    else
                    {
                        SingletonMonoBehavior<Game>.Instance.Camera.Injury();
                    }
                    SingletonMonoBehavior<Game>.Instance.Effect.PlayInjuryEffect(mHitInfo.mHitLayer == (uint)Defines.PlayerLayer.CHARACTER_HEAD || isHead);
                    // A body hit adds the combo effect on top of the normal injury effect chosen
                    // above.
                    if (mHitInfo.mHitLayer == (uint)Defines.PlayerLayer.CHARACTER_BODY)
                    {
                        SingletonMonoBehavior<Game>.Instance.Effect.PlayComboInjuryEffect();
                    }
                    if (mShootInfo.mArrow != 0)
                    {
                        SingletonMonoBehavior<Game>.Instance.Effect.PlayArrowScreen(mShootInfo.mArrow);
                    }
                }
            }
        }
    }
}
