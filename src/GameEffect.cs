/*
 * Drives the on-screen combat effects of a match. It shows and hides prebuilt child effects found
 * by name in Start, spawns prefab effects from Resources, and tints outgoing-arrow effects by
 * arrow kind. Timed sequences (the start banner, poison ticks and shower ticks) run as iterator
 * states, with one StateMachine per EffectType slot, and Update ticks every slot. Tween and
 * sprite-animation callbacks either hide and rewind a reused child or destroy a spawned clone.
 * Start must run before any Play method, because it fills the child references and the
 * state-machine array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DataStructure;

public class GameEffect : MonoBehaviour
{
	/// <summary>
	/// The values index mStateMachines, and EFFECT_COUNT is the array length, so a new slot must be
	/// declared before EFFECT_COUNT.
	/// </summary>
	private enum EffectType : int
	{
		EFFECT_START = 0,
		EFFECT_POISON,
		EFFECT_SHOWER,
		EFFECT_COUNT
	}

	// Effect
	private Transform mEffectStart = null;
	private UISprite mSpeedLine = null;
	private UISprite mComboInjury = null;
	private Transform mEffectBlood = null;
	private Transform mEffectWin = null;
	private Transform mEffectLose = null;
	private Transform mHuntOver = null;

	// Arrow splash
	private GameObject mArrowSplash = null;
	private GameObject mArrowShower = null;

	/// <summary>
	/// Each slot has its own machine, so poison and shower sequences run side by side and clearing
	/// one does not touch the others; Start fills the array.
	/// </summary>
	private StateMachine[] mStateMachines = new StateMachine[(int)EffectType.EFFECT_COUNT];

	/// <summary>
	/// Channels are written as 0–255 values divided by 255 because Color takes floats from 0 to 1.
	/// </summary>
	static public Color ColorIceArrow = new Color(37.0f/255.0f, 179.0f/255.0f, 238.0f/255.0f);
	static public Color ColorPoisonArrow = new Color(22.0f/255.0f, 227.0f/255.0f, 19.0f/255.0f);
	static public Color ColorFireArrow = new Color(250.0f/255.0f, 117.0f/255.0f, 0.0f/255.0f);
	static public Color ColorShakeArrow = new Color(247.0f/255.0f, 194.0f/255.0f, 69.0f/255.0f);

	private void Start()
	{
		for (int index = 0; index < (int)EffectType.EFFECT_COUNT; index++)
			mStateMachines[index] = new StateMachine();

		// Transform.Find returns null for a missing child; SpeedLine and ComboInjury are
		// dereferenced at once, the others only when their Play method runs.
		mEffectStart = transform.Find("Start");
		mEffectBlood = transform.Find("Blood");
		mEffectWin = transform.Find("Win");
		mEffectLose = transform.Find("Lose");
		mHuntOver = transform.Find("HuntOver");
		mSpeedLine = transform.Find("SpeedLine").GetComponent<UISprite>();
		mComboInjury = transform.Find("ComboInjury").GetComponent<UISprite>();

		// InitializeEvent reads mSpeedLine and mEffectBlood, so it must come after the lookups.
		InitializeEvent();
	}

	private void InitializeEvent()
	{
		// Both reused tweens report to TweenFinished, which hides the object and rewinds the tween
		// so the next PlaySpeedLine or PlayBloodEffect starts from the beginning.
		mSpeedLine.GetComponent<TweenAlpha>().onFinished.Add(new EventDelegate(TweenFinished));
		mEffectBlood.GetComponent<TweenAlpha>().onFinished.Add(new EventDelegate(TweenFinished));
	}

	/// <summary>
	/// UISpriteAnimation.current is the animation whose onFinished fired, so one handler can serve
	/// several objects.
	/// </summary>
	public void SpriteAnimationFinished()
	{
		UISpriteAnimation.current.gameObject.SetActive(false);
		UISpriteAnimation.current.Reset();
	}

	public void TweenFinished()
	{
		UITweener.current.gameObject.SetActive(false);
		UITweener.current.ResetToBeginning();
	}

	/// <summary>
	/// For clones spawned per hit: they are destroyed rather than hidden, since no field keeps them
	/// for reuse.
	/// </summary>
	public void TweenColonedFinished()
	{
		GameObject.Destroy(UITweener.current.gameObject);
	}

	public void SpriteAnimationColonedFinished()
	{
		GameObject.Destroy(UISpriteAnimation.current.gameObject);
	}

	/// <summary>
	/// The iterator states pushed by the Play methods advance only here, once per frame.
	/// </summary>
	public void Update()
	{
		for (int index = 0; index < (int)EffectType.EFFECT_COUNT; index++)
			mStateMachines[index].Update();
	}

	/// <summary>
	/// The banner shows, waits 0.7 seconds through UtilityStates.Delay, then hides.
	/// </summary>
	public void PlayStartEffect()
	{
		mStateMachines[(int)EffectType.EFFECT_START].PushState(EffectStart());
	}

	private IEnumerable EffectStart()
	{
		mEffectStart.gameObject.SetActive(true);

		yield return UtilityStates.Delay(0.7f);

		mEffectStart.gameObject.SetActive(false);
	}

	/// <summary>
	/// TweenFinished hides the lines again when the tween ends.
	/// </summary>
	public void PlaySpeedLine()
	{
		mSpeedLine.gameObject.SetActive(true);
		UITweener tween = mSpeedLine.GetComponent<UITweener>();
		tween.PlayForward();
	}

	/// <summary>
	/// Spawns an outgoing arrow under this effect root and returns its GameArrowFly; SetInfo's
	/// first argument true marks it outgoing.
	/// </summary>
	public GameArrowFly PlayArrowOut(ShootInfo shootInfo, HitInfo hitInfo, GameDamage damage, bool kill, List<GameSplashDamage> splashDamages = null)
	{
		GameObject arrowOut = Instantiate(Resources.Load("Objects/Game/Arrow/ArrowOut")) as GameObject;
		GameUtility.SetParent(arrowOut.transform, transform);

		// Arrow 0 keeps the prefab's Effect color. 1000 means fire. Any other value takes its tint
		// from the skill's subtype, and an unknown subtype or missing skill gives white.
		if (shootInfo.mArrow != 0)
		{
			UISprite effect = arrowOut.transform.Find("Effect").GetComponent<UISprite>();

			Color color = Color.white;

			if (shootInfo.mArrow == 1000)
				color = ColorFireArrow;
			else
			{
				SkillData skillData = SkillDataManager.GetData(shootInfo.mArrow);
				if (skillData != null)
				{
					if (skillData.mSubTypes == (ushort)SkillDataManager.SubType.IceArrow)
						color = ColorIceArrow;
					else if (skillData.mSubTypes == (ushort)SkillDataManager.SubType.PoisonArrow)
						color = ColorPoisonArrow;
					else if (skillData.mSubTypes == (ushort)SkillDataManager.SubType.FIreArrow)
						color = ColorFireArrow;
					else if (skillData.mSubTypes == (ushort)SkillDataManager.SubType.ShakeArrow)
						color = ColorShakeArrow;
				}
			}

			effect.color = color;
		}

		GameArrowFly arrowFly = arrowOut.AddComponent<GameArrowFly>();
		arrowFly.SetInfo(true, shootInfo, hitInfo, damage, kill, splashDamages);

		return arrowFly;
	}

	/// <summary>
	/// Plays the miss sound in every case, then spawns either the kill prefab under this root or a
	/// flung arrow under the Game root.
	/// </summary>
	public GameArrowFly PlayArrowIn(EnemyObject source, ShootInfo shootInfo, HitInfo hitInfo, GameDamage damage, bool kill)
	{
		GameUtility.PlaySound(Resources.Load("Sounds/wav/arrow_in_miss") as AudioClip, false, this.gameObject);

		GameObject arrowIn;

		if (kill == true)
		{
			arrowIn = Instantiate(Resources.Load("Objects/Game/Arrow/ArrowInKill")) as GameObject;
			GameUtility.SetParent(arrowIn.transform, transform);
		}
		else
		{
			arrowIn = Instantiate(Resources.Load("Objects/Game/Environment/FlingedArrow")) as GameObject;
			FlingedArrow arrow = arrowIn.GetComponent<FlingedArrow>();
			GameUtility.SetParent(arrow.transform, SingletonMonoBehavior<Game>.Instance.transform);

			// The target is the source's local position offset by the camera's x and y. For
			// example, a source at (100, 50) with the camera at (-20, 10) gives (80, 60); z stays
			// the source's.
			GameCamera camera = SingletonMonoBehavior<Game>.Instance.Camera;
			Vector3 cameraPos = camera.transform.localPosition;
			Vector3 targetPos = source.transform.localPosition;
			targetPos.x += cameraPos.x;
			targetPos.y += cameraPos.y;

			// True only when a hit record exists and names the local player.
			arrow.IsHit = (hitInfo != null && hitInfo.mHitID == LocalUser.GameRoom.GetLocalPlayerID());
			arrow.Initialize(targetPos);
		}

		GameArrowFly arrowFly = arrowIn.AddComponent<GameArrowFly>();
		arrowFly.SetInfo(false, shootInfo, hitInfo, damage, kill, null);

		return arrowFly;
	}

	/// <summary>
	/// Builds a plain-arrow hit record from just the victim ID, with no damage, so a kill shot can
	/// be shown without full shot data.
	/// </summary>
	public void PlayArrowOutKill(short hitID)
	{
		ShootInfo shootInfo = new ShootInfo();
		shootInfo.mArrow = 0;
		shootInfo.mIsHit = true;

		HitInfo hitInfo = new HitInfo();
		hitInfo.mHitID = hitID;

		PlayArrowOut(shootInfo, hitInfo, null, true, null);
	}

	/// <summary>
	/// kill is true, so PlayArrowIn takes the kill branch and does not read the null source.
	/// </summary>
	public void PlayArrowInKill()
	{
		ShootInfo shootInfo = new ShootInfo();
		shootInfo.mArrow = 0;
		shootInfo.mIsHit = true;

		PlayArrowIn(null, shootInfo, null, null, true);
	}

	/// <summary>
	/// Head injuries keep the prefab position. Body injuries are moved by a random offset of up to
	/// 50 units left and down. Either kind is destroyed when its tween ends.
	/// </summary>
	public void PlayInjuryEffect(bool head)
	{
		GameObject injury;

		if (head == true)
		{
			injury = Instantiate(Resources.Load("Objects/Game/Screen/HeadInjury")) as GameObject;
			injury.GetComponent<UITweener>().onFinished.Add(new EventDelegate(TweenColonedFinished));
		}
		else
		{
			injury = Instantiate(Resources.Load("Objects/Game/Screen/Injury")) as GameObject;
			injury.GetComponent<UITweener>().onFinished.Add(new EventDelegate(TweenColonedFinished));
			GameUtility.SetParent(injury.transform, transform);
			injury.transform.localPosition = injury.transform.localPosition + new Vector3(Random.Range(-50.0f, 0.0f), Random.Range(-50.0f, 0.0f), 0.0f);
		}

		GameUtility.SetParent(injury.transform, transform);
	}

	public void PlayComboInjuryEffect()
	{
		mComboInjury.gameObject.SetActive(true);
	}

	/// <summary>
	/// delay becomes the tween's start delay; Shower passes 0.1 on each tick.
	/// </summary>
	public void PlayBloodEffect(float delay)
	{
		mEffectBlood.gameObject.SetActive(true);
		UITweener animation = mEffectBlood.GetComponent<UITweener>();
		animation.delay = delay;
		animation.PlayForward();
	}

	public void PlayWinEffect()
	{
		mEffectWin.gameObject.SetActive(true);
	}

	public void PlayLoseEffect()
	{
		mEffectLose.gameObject.SetActive(true);
	}

	public void PlayHuntOver()
	{
		mHuntOver.gameObject.SetActive(true);
	}

	/// <summary>
	/// The skill's mCustomData[1] sets the overlay animation length and, for poison, also the
	/// number of ticks.
	/// </summary>
	public void PlayArrowScreen(ushort arrow)
	{
		GameObject screen;

		SkillData skillData = SkillDataManager.GetData(arrow);

		if (skillData.mSubTypes == (ushort)SkillDataManager.SubType.IceArrow)
		{
			screen = Instantiate(Resources.Load("Objects/Game/Screen/ScreenIce")) as GameObject;
			GameUtility.SetParent(screen.transform, transform);

			screen.GetComponent<UISpriteAnimation>().length = (float)skillData.mCustomData[1];
			screen.GetComponent<UISpriteAnimation>().onFinished.Add(new EventDelegate(SpriteAnimationColonedFinished));
		}
		else if (skillData.mSubTypes == (ushort)SkillDataManager.SubType.PoisonArrow)
		{
			screen = Instantiate(Resources.Load("Objects/Game/Screen/ScreenPoison")) as GameObject;
			GameUtility.SetParent(screen.transform, transform);

			screen.GetComponent<UISpriteAnimation>().length = (float)skillData.mCustomData[1];
			screen.GetComponent<UISpriteAnimation>().onFinished.Add(new EventDelegate(SpriteAnimationColonedFinished));

			GameUtility.PlaySound(Resources.Load("Sounds/wav/poison_hit") as AudioClip, true, screen);

			// Clearing first makes a new poison hit restart the ticking instead of running a
			// second sequence beside the first.
			mStateMachines[(int)EffectType.EFFECT_POISON].Clear();
			mStateMachines[(int)EffectType.EFFECT_POISON].PushState(Poison((float)skillData.mCustomData[1]));
		}
		else if (skillData.mSubTypes == (ushort)SkillDataManager.SubType.FIreArrow)
		{
			screen = Instantiate(Resources.Load("Objects/Game/Screen/ScreenFire")) as GameObject;
			GameUtility.SetParent(screen.transform, transform);

			screen.GetComponent<UISpriteAnimation>().length = (float)skillData.mCustomData[1];
			screen.GetComponent<UISpriteAnimation>().onFinished.Add(new EventDelegate(SpriteAnimationColonedFinished));

			GameUtility.PlaySound(Resources.Load("Sounds/wav/fire_debuff") as AudioClip, true, screen);
		}
	}

	/// <summary>
	/// One tick per whole second of length. For example, 3.7 truncates to 3, giving three injury
	/// flashes and three camera Injury calls at 1-second intervals.
	/// </summary>
	private IEnumerable Poison(float length)
	{
		int turn = (int)length;
		for (int index = 0; index < turn; index++)
		{
			yield return UtilityStates.Delay(1.0f);

			PlayInjuryEffect(false);
			SingletonMonoBehavior<Game>.Instance.Camera.Injury();
		}
	}

	public void PlayItemScreen(ushort itemKind)
	{
		SkillData skillData = SkillDataManager.GetData(itemKind);
		if (skillData == null)
			return;

		if (skillData.mSubTypes == (ushort)SkillDataManager.SubType.Shower)
		{
			GameObject screen = Instantiate(Resources.Load("Objects/Game/Screen/ScreenShower")) as GameObject;
			GameUtility.SetParent(screen.transform, transform);

			screen.GetComponent<UISpriteAnimation>().length = (float)skillData.mCustomData[1];
			screen.GetComponent<UISpriteAnimation>().onFinished.Add(new EventDelegate(SpriteAnimationColonedFinished));

			// Unlike poison, the shower slot is not cleared before the push.
			mStateMachines[(int)EffectType.EFFECT_SHOWER].PushState(Shower((float)skillData.mCustomData[1]));
		}
	}

	/// <summary>
	/// Ticks every 0.3 seconds. For example, length 2.0 gives 2.0/0.3 ≈ 6.67, truncated to 6 ticks;
	/// each flashes blood after a 0.1 s delay and calls the camera's Injury.
	/// </summary>
	private IEnumerable Shower(float length)
	{
		int turn = (int)(length / 0.3f);

		for (int index = 0; index < turn; index++)
		{
			yield return UtilityStates.Delay(0.3f);

			PlayBloodEffect(0.1f);
			SingletonMonoBehavior<Game>.Instance.Camera.Injury();
		}
	}

	/// <summary>
	/// The splash object is created on first use, kept in mArrowSplash and replayed afterwards;
	/// Play(true) also starts child particle systems.
	/// </summary>
	public void PlayerArrowSplash()
	{
		if (mArrowSplash == null)
		{
			mArrowSplash = Instantiate(Resources.Load("Objects/Effect/SplashArrow/SplashArrow")) as GameObject;
			GameUtility.SetParent(mArrowSplash.transform, transform);
		}

		ParticleSystem particle = mArrowSplash.GetComponentInChildren<ParticleSystem>();
		particle.Play(true);
	}

	/// <summary>
	/// Same create-once-then-replay pattern as PlayerArrowSplash, kept in mArrowShower.
	/// </summary>
	public void PlayArrowShower()
	{
		if (mArrowShower == null)
		{
			mArrowShower = Instantiate(Resources.Load("Objects/Effect/ArrowShower/ArrowShower")) as GameObject;
			GameUtility.SetParent(mArrowShower.transform, transform);
		}

		ParticleSystem particle = mArrowShower.GetComponentInChildren<ParticleSystem>();
		particle.Play(true);
	}
}
