/*
 * Drives the local player during a match. Initialize loads the account's character, mount and
 * weapon data and attaches a PlayerBase with death and per-layer hit sounds, and SetStats sets
 * life and the aim and reload lengths. SetState timestamps each change, and Update measures from
 * that stamp to advance aiming until auto-release and reloading until the player returns to idle.
 * Aim and Shoot change state and send packets to the Forward server, with Shoot first resolving
 * which enemies overlap the camera's aim. Damage, food and pickups change life, clamped to zero
 * and the maximum, and push the new fraction to the Game's health bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GamePlayer : MonoBehaviour
{
	/// <summary>
	/// One slot per StateMachineType before SMT_COUNT; only the buff machine exists, so SMT_COUNT
	/// is 1.
	/// </summary>
	private StateMachine[] mStateMachines = new StateMachine[(int)StateMachineType.SMT_COUNT];
	public enum PlayerState
	{
		PS_NONE,
		PS_IDLE,
		PS_AIM,
		PS_RELOAD,
		PS_ENDING
	}

	private enum StateMachineType
	{
		SMT_BUFF,
		SMT_COUNT
	}
	
	private GamePlayer.PlayerState mState;

	private float mStateTime;

	private PlayerBase mPlayerBase;

	private bool mIsFemale;

	private uint mMaxLife;

	private uint mLife;

	private float mAimTime;

	private float mReloadTime;

	private float mSteadyTime;

	private Collider mHitObject;

	private Dictionary<ushort, float> mAttributes = new Dictionary<ushort, float>();

	private void Start()
	{
		// Start fills every slot, and Update indexes them without checks, so it relies on Start
		// having run first.
		for (int i = 0; i < (int)StateMachineType.SMT_COUNT; i++)
		{
			this.mStateMachines[i] = new StateMachine();
		}
	}

	public void Initialize()
	{
		DataStructure.CharacterData character = CharacterDataManager.GetData(SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mCharacter);
		DataStructure.MountData mount = MountDataManager.GetData(SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mMount);
		DataStructure.WeaponData weapon = WeaponDataManager.GetData(SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mWeapon);
		// Even character kinds count as female, which selects the female death and hit sounds
		// below.
		this.mIsFemale = (character.mKind % 2 == 0);
		this.mSteadyTime = weapon.mSteadyTime;
		this.mPlayerBase = base.gameObject.AddComponent<PlayerBase>();
		this.mPlayerBase.mAudioDie = ((!this.mIsFemale) ? Resources.Load("Sounds/wav/male_die") : Resources.Load("Sounds/wav/female_die")) as AudioClip;
		LayerSound hitMountBody = new LayerSound();
		hitMountBody.mLayer = (int)Defines.PlayerLayer.MOUNT_BODY;
		hitMountBody.mAudio = Resources.Load((!mount.mBeastCollision) ? "Sounds/wav/horse_hit_head" : "Sounds/wav/horse_hit_head") as AudioClip;
		LayerSound hitMountHead = new LayerSound();
		hitMountHead.mLayer = (int)Defines.PlayerLayer.MOUNT_HEAD;
		hitMountHead.mAudio = Resources.Load((!mount.mBeastCollision) ? "Sounds/wav/horse_hit_head" : "Sounds/wav/horse_hit_head") as AudioClip;
		LayerSound hitBody = new LayerSound();
		hitBody.mLayer = (int)Defines.PlayerLayer.CHARACTER_BODY;
		hitBody.mAudio = ((!this.mIsFemale) ? Resources.Load("Sounds/wav/male_hit_body") : Resources.Load("Sounds/wav/female_hit_body")) as AudioClip;
		LayerSound hitHead = new LayerSound();
		hitHead.mLayer = (int)Defines.PlayerLayer.CHARACTER_HEAD;
		hitHead.mAudio = ((!this.mIsFemale) ? Resources.Load("Sounds/wav/male_hit_head") : Resources.Load("Sounds/wav/female_hit_head")) as AudioClip;
		// The four entries pair the mount body, mount head, character body and character head
		// layers each with its own clip.
		this.mPlayerBase.mAudioHits.Add(hitMountBody);
		this.mPlayerBase.mAudioHits.Add(hitMountHead);
		this.mPlayerBase.mAudioHits.Add(hitBody);
		this.mPlayerBase.mAudioHits.Add(hitHead);
	}

	public void SetStats(uint maxLife, float aimLength, float reloadLength)
	{
		// Life starts full, and the health bar fraction is always life over this maximum.
		this.mMaxLife = (this.mLife = maxLife);
		this.mAimTime = aimLength;
		this.mReloadTime = reloadLength;
	}

	public uint GetMaxLife()
	{
		return this.mMaxLife;
	}

	public uint GetLife()
	{
		return this.mLife;
	}

	public GamePlayer.PlayerState GetState()
	{
		return this.mState;
	}

	public Collider GetHitCollider()
	{
		return this.mHitObject;
	}

	public void SetState(GamePlayer.PlayerState state)
	{
		HealthBar healthBar = SingletonMonoBehavior<Game>.Instance.HealthBar;
		// The health bar is shown when the player first leaves PS_NONE and hidden on entering
		// PS_ENDING; other transitions leave it as it is.
		if (this.mState == GamePlayer.PlayerState.PS_NONE && state != GamePlayer.PlayerState.PS_NONE)
		{
			if (healthBar != null)
			{
				healthBar.gameObject.SetActive(true);
			}
		}
		else if (this.mState != GamePlayer.PlayerState.PS_ENDING && state == GamePlayer.PlayerState.PS_ENDING && healthBar != null)
		{
			healthBar.gameObject.SetActive(false);
		}
		this.mState = state;
		// UpdateAim and UpdateReload measure elapsed time from this stamp, so every SetState call
		// restarts their timers, even one that sets the same state again.
		this.mStateTime = Time.time;
	}

	public void Update()
	{
		if (this.mState == GamePlayer.PlayerState.PS_AIM)
		{
			this.UpdateAim();
		}
		else if (this.mState == GamePlayer.PlayerState.PS_RELOAD)
		{
			this.UpdateReload();
		}
		for (int i = 0; i < (int)StateMachineType.SMT_COUNT; i++)
		{
			this.mStateMachines[i].Update();
		}
	}

	private void UpdateAim()
	{
		// Past Defines.AUTO_SHOOT_TIME the Game is told to release the charge, and no aim progress
		// is reported that frame.
		if (Time.time - this.mStateTime > Defines.AUTO_SHOOT_TIME)
		{
			SingletonMonoBehavior<Game>.Instance.OnChargeRelease();
			return;
		}
		// Progress is elapsed time capped at mAimTime and divided by it: with mAimTime 2, 0.5 s
		// gives 0.25 and 3 s gives 1. The second argument turns true once elapsed time exceeds the
		// weapon's steady time.
		float normalized = Mathf.Min(Time.time - this.mStateTime, this.mAimTime);
		normalized /= this.mAimTime;
		SingletonMonoBehavior<Game>.Instance.Aiming(normalized, Time.time - this.mStateTime > this.mSteadyTime);
	}

	private void UpdateReload()
	{
		if (Time.time - this.mStateTime > this.mReloadTime)
		{
			// The state returns to idle before Game.Reload runs, so that call already sees
			// PS_IDLE.
			this.SetState(GamePlayer.PlayerState.PS_IDLE);
			SingletonMonoBehavior<Game>.Instance.Reload();
		}
	}

	public void Aim(ushort arrowKind)
	{
		this.SetState(GamePlayer.PlayerState.PS_AIM);
		this.RequestAim(arrowKind);
	}

	private void RequestAim(ushort arrowKind)
	{
		// Layout is the Aim message id, then the arrow kind; if no Forward proxy exists the packet
		// is dropped without error.
		NetPacket netPacket = new NetPacket();
		netPacket.Push((ushort)UserMessage.Aim);
		netPacket.Push(arrowKind);
		netPacket.UpdateHeader();
		ServerProxyManager serverProxyManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		if (serverProxyManager != null)
		{
			serverProxyManager.Send(netPacket);
		}
	}

	public void Shoot(ushort arrowKind, float radius)
	{
		this.SetState(GamePlayer.PlayerState.PS_RELOAD);
		// Cleared first so GetHitCollider returns null unless this shot picks a single target.
		this.mHitObject = null;
		short hitPlayer = -1;
		short part = -1;
		Vector2 point = Vector2.zero;
		List<short> splashPlayers = new List<short>();
		// With no overlaps the request still goes out, with hitPlayer and part at -1 and an empty
		// splash list.
		Collider[] overlapColliders = SingletonMonoBehavior<Game>.Instance.Camera.GetOverlapColliders(radius);
		if (overlapColliders.Length > 0)
		{
			// A positive radius is a splash shot: each overlapping enemy is listed once by id, and
			// hitPlayer stays -1.
			if (radius > 0f)
			{
				for (int i = 0; i < overlapColliders.Length; i++)
				{
					Collider collider = overlapColliders[i];
					// Each collider's grandparent is expected to hold the EnemyObject.
					EnemyObject enemyObject = collider.transform.parent.parent.GetComponent<EnemyObject>();
					GameEnemy target = enemyObject.Target;
					if (!splashPlayers.Contains((short)target.GetID()))
					{
						splashPlayers.Add((short)target.GetID());
					}
				}
			}
			else
			{
				// A direct shot picks the enemy whose UIPanel depth is highest, breaking ties by
				// the larger part from HasCollision; starting at -100 lets any real depth and part
				// win. Example: depth 5 part 0 beats depth 3 part 2, and between two depth 3 hits
				// part 2 beats part 1.
				int bestDepth = -100;
				short bestPart = -100;
				for (int j = 0; j < overlapColliders.Length; j++)
				{
					Collider collider = overlapColliders[j];
					EnemyObject enemyObject = collider.transform.parent.parent.GetComponent<EnemyObject>();
					GameEnemy target = enemyObject.Target;
					int depth = enemyObject.GetComponent<UIPanel>().depth;
					short hitPart = enemyObject.HasCollision(collider.collider);
					if (depth > bestDepth || (depth == bestDepth && hitPart > bestPart))
					{
						bestDepth = depth;
						bestPart = hitPart;
						hitPlayer = (short)target.GetID();
						part = hitPart;
						// The point is the negation of the camera's world-to-screen offset plus
						// the enemy's local position.
						point = -(SingletonMonoBehavior<Game>.Instance.Camera.GetWorldToScreen() + enemyObject.gameObject.transform.localPosition);
						this.mHitObject = collider.collider;
					}
				}
			}
		}
		this.RequestShoot(hitPlayer, part, point, splashPlayers, arrowKind);
		SingletonMonoBehavior<Game>.Instance.Effect.PlaySpeedLine();
	}

	private void RequestShoot(short hitPlayer, short part, Vector2 point, List<short> splashPlayers, ushort arrowKind)
	{
		NetPacket netPacket = new NetPacket();
		netPacket.Push((ushort)UserMessage.Shoot);
		netPacket.Push(arrowKind);
		netPacket.Push(hitPlayer);
		// Part and the point's x and y are written only for a hit with a non-negative part; the
		// splash count and each splash id follow in every case.
		if (hitPlayer != -1 && part >= 0)
		{
			netPacket.Push((ushort)part);
			netPacket.Push(point.x);
			netPacket.Push(point.y);
		}
		netPacket.Push((ushort)splashPlayers.Count);
		if (splashPlayers.Count > 0)
		{
			using (List<short>.Enumerator enumerator = splashPlayers.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					short current = enumerator.Current;
					netPacket.Push(current);
				}
			}
		}
		netPacket.UpdateHeader();
		ServerProxyManager serverProxyManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		if (serverProxyManager != null)
		{
			serverProxyManager.Send(netPacket);
		}
	}

	public void RequestUseItem(ushort skill)
	{
		NetPacket netPacket = new NetPacket();
		netPacket.Push((ushort)UserMessage.UseItem);
		netPacket.Push(skill);
		netPacket.UpdateHeader();
		ServerProxyManager serverProxyManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		if (serverProxyManager != null)
		{
			serverProxyManager.Send(netPacket);
		}
	}

	public void UseItem(ushort itemKind)
	{
		// Arrow shower only plays its effect, and an unknown skill kind does nothing.
		if (itemKind == (ushort)Defines.HuntSkill.HS_ARROW_SHOWER)
		{
			SingletonMonoBehavior<Game>.Instance.Effect.PlayArrowShower();
			return;
		}
		DataStructure.SkillData skillData = SkillDataManager.GetData(itemKind);
		if (skillData == null)
		{
			return;
		}
		if (skillData.mSubTypes == (ushort)SkillDataManager.SubType.Food)
		{
			// Food heals by its first custom value, clamped to the maximum: life 80, max 100 and
			// heal 30 give 100.
			if (this.mLife + skillData.mCustomData[0] < this.mMaxLife)
			{
				this.mLife += skillData.mCustomData[0];
			}
			else
			{
				this.mLife = this.mMaxLife;
			}
			float percent = (float)this.mLife / (float)this.mMaxLife;
			SingletonMonoBehavior<Game>.Instance.HealthBar.SetPercent(percent);
		}
		else if (skillData.mSubTypes == (ushort)SkillDataManager.SubType.Ship || skillData.mSubTypes == (ushort)SkillDataManager.SubType.Mirror)
		{
			// Ship and Mirror show a buff icon named after the skill's resource and queue Buff on
			// the buff machine, which hides the icon after the first custom value in seconds.
			SingletonMonoBehavior<Game>.Instance.HealthBar.mBuff.gameObject.SetActive(true);
			SingletonMonoBehavior<Game>.Instance.HealthBar.mBuff.spriteName = "Icon_" + skillData.mResourceName;
			this.mStateMachines[(int)StateMachineType.SMT_BUFF].PushState(this.Buff((float)skillData.mCustomData[0]));
		}
	}

	public void PickHealth(uint health)
	{
		if (this.mLife + health < this.mMaxLife)
		{
			this.mLife += health;
		}
		else
		{
			this.mLife = this.mMaxLife;
		}
		float percent = (float)this.mLife / (float)this.mMaxLife;
		SingletonMonoBehavior<Game>.Instance.HealthBar.SetPercent(percent);
	}

	/// <summary>
	/// Runs on the buff state machine: waits lengh seconds through UtilityStates.Delay, then hides
	/// the health bar's buff icon.
	/// </summary>
	private IEnumerable Buff(float lengh)
	{
	    yield return UtilityStates.Delay(lengh);
	    SingletonMonoBehavior<Game>.Instance.HealthBar.mBuff.gameObject.SetActive(false);
	}

	public void OnArrowDieHit()
	{
		// Passes layer -1 with the second flag set, the flag ShowDamage sets when life reaches
		// zero.
		this.mPlayerBase.PlayHitSound(-1, true);
	}

	public void ShowDamage(uint damage)
	{
		// Life clamps at zero: life 20 and damage 30 leave 0. This overload shows combo 0 and
		// plays no hit sound.
		if (this.mLife > damage)
		{
			this.mLife -= damage;
		}
		else
		{
			this.mLife = 0u;
		}
		SingletonMonoBehavior<Game>.Instance.FloatText.ShowFloatDamage(damage, 0);
		float percent = this.mLife / (float)this.mMaxLife;
		SingletonMonoBehavior<Game>.Instance.HealthBar.SetPercent(percent);
	}

	public void ShowDamage(DataStructure.HitInfo hitInfo, DataStructure.GameDamage damage)
	{
		// Base and extra damage are applied as one total, and the hit sound is told whether this
		// hit brought life to zero.
		uint total = damage.mDamage + damage.mExtraDamage;
		if (this.mLife > total)
		{
			this.mLife -= total;
		}
		else
		{
			this.mLife = 0u;
		}
		this.mPlayerBase.PlayHitSound(hitInfo.mHitLayer, this.mLife == 0u);
		SingletonMonoBehavior<Game>.Instance.FloatText.ShowFloatDamage(total, hitInfo.mCombo);
		float percent = this.mLife / (float)this.mMaxLife;
		SingletonMonoBehavior<Game>.Instance.HealthBar.SetPercent(percent);
	}
}
