/*
 * Shows the player's resources on any number of panels from one set of static values that the
 * static setters update. Each setter bumps a shared change counter, and every panel refreshes its
 * labels in Update once its own count lags behind. Stamina is recomputed every frame from the
 * account's stamina, its last consume time and the forward server's clock, together with a regen
 * countdown. Panels marked Dynamic animate coin, ingot and stamina from the displayed value to the
 * new one. Other panels, and a Dynamic panel's first refresh, set the text directly.
 */
using UnityEngine;
using System;

public class ResourcePanel : MonoBehaviour
{
	private static int mStamina = 0;
	private static ulong mCoin;
	private static ulong mIngot;
	private static ushort mLevel;
	private static ulong mExp;
	private static ushort mHuntPoint;
	private static ushort mBossStamina;

	private bool mCoinTweening;
	private bool mIngotTweening;
	private bool mStaminaTweening;
	private double mTempCoin;
	private double mTempIngot;
	private double mTempStamina;
	private float mCoinTweeningRate = 10000;
	private float mIngotTweeningRate = 100;

	// Counts value changes; each panel refreshes until it has shown the latest count.
	private static int mChanges;
	private int mShownChanges;

	public UILabel Stamina;
	public UILabel StaminaCountdown;
	public UILabel Coin;
	public UILabel Ingot;
	public UILabel Level;
	public UISprite Exp;
	public UILabel HuntPoint;
	public UILabel BossStamina;

	public bool Dynamic;
	private bool mInitialized;

	private void Update()
	{
		if (mShownChanges != mChanges)
		{
			Refresh();
		}

		ushort stamina = SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mStamina;
		long countdown = 0L;
		if (stamina < Defines.MaxStamina)
		{
			int defeciency = Defines.MaxStamina - stamina;
			long staminaConsumeTime = SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mStaminaConsumeTime;
			long currentServerTime = SingletonMonoBehavior<NetworkManager>.Instance
				.GetServerProxyManager(NetDefines.ServerType.Forward).GetServerRealTime();
			long sinceConsumed = currentServerTime - staminaConsumeTime;
			// One point is regained per StaminaRegenTime seconds since mStaminaConsumeTime, up to
			// MaxStamina. For example, with a regen time of 300 s and 700 s since consumption,
			// periods is 2, stamina rises by 2 unless that reaches the cap, and the countdown is
			// 300 - 700 % 300 = 200 s, shown as 3:20.
			long periods = sinceConsumed / Defines.StaminaRegenTime;
			if (periods > 0L)
			{
				//Calculate stamina
				int addStamina = periods > Defines.MaxStamina ? Defines.MaxStamina : (int)periods;
				if (addStamina >= defeciency)
					stamina = Defines.MaxStamina;
				else
					stamina += (ushort)addStamina;
			}

			//Calculate stamina countdown
			if (stamina != Defines.MaxStamina)
				countdown = Defines.StaminaRegenTime - sinceConsumed % Defines.StaminaRegenTime;
		}
		if (StaminaCountdown != null)
		{
			if (stamina >= Defines.MaxStamina)
				StaminaCountdown.text = string.Empty;
			else
				StaminaCountdown.text = ((int)(countdown / 60L)).ToString() + ":" + ((int)(countdown % 60L)).ToString("D2");
		}

		// A recomputed value that differs goes through SetStamina, which bumps the shared counter
		// so every panel refreshes.
		if (mStamina != stamina)
			SetStamina(stamina);

		if (Dynamic)
		{
			if (mCoinTweening)
				mCoinTweening = TweenNumber(Coin, (long)mCoin, mCoinTweeningRate, ref mTempCoin);

			if (mIngotTweening)
				mIngotTweening = TweenNumber(Ingot, (long)mIngot, mIngotTweeningRate, ref mTempIngot);

			if (mStaminaTweening && Stamina != null)
			{
				// Stamina tweens at a fixed 10 points per second. TweenNumber writes only the
				// number, so the maximum is appended again every frame.
				mStaminaTweening = TweenNumber(Stamina, mStamina, 10, ref mTempStamina);
				Stamina.text += "/" + Defines.MaxStamina;
			}
		}
	}

	private void Refresh()
	{
		// A Dynamic panel's first refresh still writes the values directly, which gives later
		// tweens a number to parse as their start.
		if (!Dynamic || !mInitialized)
		{
			if (Stamina != null)
				Stamina.text = mStamina + "/" + Defines.MaxStamina;
			if (Coin != null)
				Coin.text = mCoin.ToString();
			if (Ingot != null)
				Ingot.text = mIngot.ToString();
			mInitialized = true;
		}
		else
		{
			if (Coin != null)
			{
				mTempCoin = float.Parse(Coin.text);
				// The rate is half the gap per second, so a tween takes about two seconds, with
				// floors of 2000 coins and 10 ingots per second. For example, going from 1000 to
				// 11000 coins gives a rate of 5000 per second.
				mCoinTweeningRate = Mathf.Abs((float)mTempCoin - (float)mCoin) * 0.5f;
				if (mCoinTweeningRate < 2000)
					mCoinTweeningRate = 2000;
				mCoinTweening = true;
			}
			
			if (Ingot != null)
			{
				mTempIngot = float.Parse(Ingot.text);
				mIngotTweeningRate = Mathf.Abs((float)mTempIngot - (float)mIngot) * 0.5f;
				if (mIngotTweeningRate < 10)
					mIngotTweeningRate = 10;
				mIngotTweening = true;
			}

			if (Stamina != null)
			{
				// Only the part before the slash is the displayed stamina number.
				mTempStamina = float.Parse(Stamina.text.Split('/')[0]);
				mStaminaTweening = true;
			}
		}

		if (Level != null)
			Level.text = ("lv." + mLevel);

		if (Exp != null)
		{
			// A required experience of 0 shows a full bar. Otherwise the ratio is clamped to 0..1,
			// so experience past the requirement also shows a full bar.
			uint levelUpExperience = AccountLevelUpDataManager.GetExperience(mLevel);
			if (levelUpExperience == 0)
				Exp.fillAmount = 1;
			else
				Exp.fillAmount = Mathf.Clamp01((float)mExp / (float)levelUpExperience);
		}

		if (HuntPoint != null)
			HuntPoint.text = mHuntPoint.ToString();

		if (BossStamina != null)
			BossStamina.text = mBossStamina + "/" + Defines.MaxBossStamina;

		mShownChanges = mChanges;
	}

	private bool TweenNumber(UILabel label, long to, float rate, ref double tempNumber)
	{
		if (label == null)
			return false;

		// Moves tempNumber toward the target by rate times the frame time. If that step would
		// overshoot the remaining gap, it writes the target and returns false, and the caller
		// stores that to stop tweening; otherwise it writes the truncated value and returns true.
		// A missing label also returns false.
		float delta = Mathf.Sign((float)(to - tempNumber)) * rate * Time.deltaTime;
		if (Mathf.Abs(delta) > Mathf.Abs((float)(to - tempNumber)))
		{
			label.text = to.ToString();
			return false;
		}
		else
		{
			tempNumber = tempNumber + delta;
			label.text = ((long)tempNumber).ToString();
		}

		return true;
	}

	/// <summary>
	/// Changes no value and only bumps the counter, so every panel rereads the static values on its
	/// next Update.
	/// </summary>
	public static void SetDirty()
	{
		++mChanges;
	}

	public static void SetStamina(int stamina)
	{
		mStamina = stamina;
		++mChanges;
	}

	public static void SetCoin(ulong coin)
	{
		mCoin = coin;
		++mChanges;
	}

	public static void SetIngot(ulong ingot)
	{
		mIngot = ingot;
		++mChanges;
	}

	public static void SetExp(uint exp, ushort level)
	{
		mExp = exp;
		mLevel = level;
		++mChanges;
	}

	public static void SetHuntPoint(ushort huntPoint)
	{
		mHuntPoint = huntPoint;
		++mChanges;
	}

	public static void SetBossStamina(ushort bossStamina)
	{
		mBossStamina = bossStamina;
		++mChanges;
	}
}
