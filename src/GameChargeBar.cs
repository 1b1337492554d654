/*
 * Runs the bow's charge-bar UI, where an optional arrow bar, once dragged nearly full, arms a
 * special arrow and hands the touch over to the charge bar. SetSkillArrow or SetHuntArrow set up
 * tint, sound and ammo, IntializeEvent wires the handlers, and SetActive resets the bars for each
 * shot. SetArrowUsed starts a cool-down that Update counts down every frame. Callers read the
 * result through ArrowBarPressed, ArrowBarArrived and IsUseArrow.
 */
using UnityEngine;
using System;

public class GameChargeBar : MonoBehaviour
{
    [SerializeField]
    private UIScrollBar mChargeBar;
    [SerializeField]
    private UISprite mChargeBarFore;
    [SerializeField]
    private UISprite mChargeBarHalo;
    [SerializeField]
    private UISprite mChargeBarHint;
    [SerializeField]
    private UISprite mChargeBarThumbHalo;

    [SerializeField]
    private UIScrollBar mArrowBar;
    [SerializeField]
    private UISprite mArrowFrame;
    [SerializeField]
    private UISprite mArrowIcon;
    [SerializeField]
    private UILabel mAmountText;
    [SerializeField]
    private UISprite mArrowCoolDownMask;
    [SerializeField]
    private UILabel mArrowCoolDownText;

    /// <summary>
    /// Remaining special arrows: -1 means no limit with the count hidden, and 0 hides the arrow
    /// bar.
    /// </summary>
    private Int32 mAmount;
    private float mCoolDown;
    /// <summary>
    /// Seconds of cool-down left; while above zero the arrow frame cannot be clicked.
    /// </summary>
    private float mCoolTime;
    private string mArrowOnSoundName = String.Empty;
    /// <summary>
    /// Set when the arrow bar reaches its end, and cleared only when SetActive(true) starts the
    /// next shot.
    /// </summary>
    private Boolean mUseArrow;
    private Boolean mHuntMode;

    private EventDelegate mArrowPress;
    private EventDelegate mArrowRelease;
    private EventDelegate mArrowChange;
    private EventDelegate mChargeRelease;
    private EventDelegate mChargeChange;

    private static Color ColorIceArrow = new Color(0.14509805f, 0.70196080f, 0.93333334f);
    private static Color ColorPoisonArrow = new Color(0.08627451f, 0.89019608f, 0.07450981f);
    private static Color ColorFireArrow = new Color(0.98039216f, 0.45882353f, 0.0000000f);
    private static Color ColorShakeArrow = new Color(0.96862745f, 0.76078431f, 0.27058825f);

    /// <summary>
    /// Hides every highlight and the cool-down overlay, then lets SetActive(false) hide both bars
    /// at value 0.
    /// </summary>
    void Start()
    {
        mChargeBarHalo.gameObject.SetActive(false);
        mChargeBarHint.gameObject.SetActive(false);
        mChargeBarThumbHalo.gameObject.SetActive(false);

        mArrowCoolDownMask.gameObject.SetActive(false);
        mArrowCoolDownText.gameObject.SetActive(false);

        SetActive(false);
    }

    void Update()
    {
        UpdateCoolDown();
    }

    /// <summary>
    /// Arrow 0 hides and drops the arrow bar. Any other id loads the skill, and a max amount of 0
    /// becomes -1, so the count hides but the bar stays usable. A subtype outside the four listed
    /// gets a white tint and keeps the previous sound path.
    /// </summary>
    public void SetSkillArrow(UInt16 arrow)
    {
        if (arrow != 0)
        {
            DataStructure.SkillData skill = SkillDataManager.GetData(arrow);
            mArrowIcon.spriteName = "Icon_" + skill.mResourceName;
            mAmount = skill.mMaxAmount != 0 ? skill.mMaxAmount : -1;
            mCoolDown = skill.mCoolDown;
            mCoolTime = 0;

            if (mAmount < 0)
            {
                mAmountText.gameObject.SetActive(false);
            }
            else
            {
                mAmountText.gameObject.SetActive(true);
                mAmountText.text = mAmount.ToString();
            }

            Color color = Color.white;
            // A shake arrow gets a colour but no aim sound.
            if (skill.mSubTypes == (Byte)SkillDataManager.SubType.IceArrow)
            {
                color = ColorIceArrow;
                mArrowOnSoundName = "Sounds/wav/ice_aim";
            }
            else if (skill.mSubTypes == (Byte)SkillDataManager.SubType.PoisonArrow)
            {
                color = ColorPoisonArrow;
                mArrowOnSoundName = "Sounds/wav/poison_aim";
            }
            else if (skill.mSubTypes == (Byte)SkillDataManager.SubType.FIreArrow)
            {
                color = ColorFireArrow;
                mArrowOnSoundName = "Sounds/wav/fire_aim";
            }
            else if (skill.mSubTypes == (Byte)SkillDataManager.SubType.ShakeArrow)
            {
                color = ColorShakeArrow;
                mArrowOnSoundName = String.Empty;
            }

            mArrowFrame.color = color;
            mChargeBarHalo.color = color;
            mChargeBarHint.color = new Color(color.r, color.g, color.b, (Single)0.5);
            mChargeBarThumbHalo.color = color;

            // The bar is looked up again because the arrow-0 branch and SetHuntArrow set mArrowBar
            // to null.
            mArrowBar = transform.Find("ArrowBar").GetComponent<UIScrollBar>();
        }
        else
        {
            mArrowBar.gameObject.SetActive(false);
            mArrowBar = null;
        }
    }

    /// <summary>
    /// Hunt mode has no arrow bar and always uses the fire tint and sound, which colour only the
    /// halos that HuntArrowActive shows.
    /// </summary>
    public void SetHuntArrow()
    {
        mArrowBar.gameObject.SetActive(false);
        mArrowBar = null;

        Color color = ColorFireArrow;
        mArrowOnSoundName = "Sounds/wav/fire_aim";
        mChargeBarHalo.color = color;
        mChargeBarThumbHalo.color = color;

        mHuntMode = true;
    }

    /// <summary>
    /// mArrowBar must still be set, so this runs before SetHuntArrow or SetSkillArrow(0). Null
    /// callbacks are skipped.
    /// </summary>
    public void IntializeEvent(EventDelegate chargeRelease, EventDelegate chargeChange)
    {
        mArrowFrame.GetComponent<UIEventTrigger>().onPress.Add(new EventDelegate(OnArrowPress));
        mArrowFrame.GetComponent<UIEventTrigger>().onRelease.Add(new EventDelegate(OnArrowRelease));
        mArrowBar.GetComponent<UIScrollBar>().onChange.Add(new EventDelegate(OnArrowChange));

        if (chargeRelease != null)
        {
            mChargeBarFore.GetComponent<UIEventTrigger>().onRelease.Add(chargeRelease);
        }

        if (chargeChange != null)
        {
            mChargeBar.GetComponent<UIScrollBar>().onChange.Add(chargeChange);
        }
    }

    public UIScrollBar ArrowBar
    {
        get { return mArrowBar; }
        set { mArrowBar = value; }
    }

    /// <summary>
    /// The hint sprite is the marker: shown by OnArrowPress, hidden on release or arrival.
    /// </summary>
    public Boolean ArrowBarPressed()
    {
        return mChargeBarHint.gameObject.activeSelf;
    }

    /// <summary>
    /// True once the arrow bar reached its end or HuntArrowActive ran, until SetActive hides the
    /// halo.
    /// </summary>
    public Boolean ArrowBarArrived()
    {
        return mChargeBarHalo.gameObject.activeSelf;
    }

    public Boolean IsUseArrow()
    {
        return mUseArrow;
    }

    /// <summary>
    /// Both states zero the charge bar and hide all highlights. The arrow bar shows only when
    /// active and mAmount is not 0. mUseArrow is cleared only on activation, so IsUseArrow still
    /// reports the finished shot.
    /// </summary>
    public void SetActive(Boolean active)
    {
        mChargeBar.value = 0;
        mChargeBar.gameObject.SetActive(active);

        if (mArrowBar != null)
        {
            mArrowBar.gameObject.SetActive(active && mAmount != 0);
        }

        mChargeBarHalo.gameObject.SetActive(false);
        mChargeBarHint.gameObject.SetActive(false);
        mChargeBarThumbHalo.gameObject.SetActive(false);

        if (active)
        {
            mUseArrow = false;
        }
    }

    /// <summary>
    /// An amount of 0 hides the arrow bar and returns early. A positive cool time disables the
    /// frame's collider, shows mask and countdown, and puts the icon one depth below the frame.
    /// </summary>
    public void SetArrowUsed(Int16 amount, Single coolTime)
    {
        mAmount = amount;
        mCoolTime = coolTime;

        if (mAmount == 0)
        {
            if (mArrowBar)
            {
                mArrowBar.gameObject.SetActive(false);
            }
            return;
        }

        if (mAmount < 0)
        {
            mAmountText.gameObject.SetActive(false);
        }
        else
        {
            mAmountText.text = mAmount.ToString();
        }

        if (mCoolTime > 0)
        {
            mArrowFrame.GetComponent<Collider>().enabled = false;
            mArrowCoolDownText.gameObject.SetActive(true);
            mArrowCoolDownMask.gameObject.SetActive(true);
            mArrowIcon.depth = mArrowFrame.depth - 1;
        }
    }

    /// <summary>
    /// With mCoolDown 10 and mCoolTime 4.6, the fill is 0.46 and the text is 5, since N0 rounds.
    /// Below zero the time clamps to 0, clicks return, frame and icon pop to 1.2 scale and tween
    /// back over 0.3 s, and the icon goes back above the frame.
    /// </summary>
    void UpdateCoolDown()
    {
        if (mCoolTime > 0)
        {
            Single percent = mCoolTime / mCoolDown;
            mArrowCoolDownMask.fillAmount = percent;
            mArrowCoolDownText.text = mCoolTime.ToString("N0");

            mCoolTime -= Time.deltaTime;
            if (mCoolTime < 0)
            {
                mCoolTime = 0;
                mArrowFrame.GetComponent<Collider>().enabled = true;
                mArrowFrame.transform.localScale = new Vector3((Single)1.2, (Single)1.2, (Single)1);
                mArrowIcon.transform.localScale = new Vector3((Single)1.2, (Single)1.2, (Single)1);
                TweenScale.Begin(mArrowFrame.gameObject, (Single)0.3, Vector3.one);
                TweenScale.Begin(mArrowIcon.gameObject, (Single)0.3, Vector3.one);
                mArrowCoolDownText.gameObject.SetActive(false);
                mArrowCoolDownMask.gameObject.SetActive(false);
                mArrowIcon.depth = mArrowFrame.depth + 1;
            }
        }
    }

    public void ResetValue()
    {
        mChargeBar.value = 0;
        mChargeBar.ForceUpdate();
    }

    public void OnArrowPress()
    {
        mChargeBarHint.gameObject.SetActive(true);
    }

    /// <summary>
    /// Releasing the arrow frame snaps both bars back to zero and hides the hint.
    /// </summary>
    public void OnArrowRelease()
    {
        if (mArrowBar != null)
        {
            mArrowBar.value = 0;
        }
        mChargeBarHint.gameObject.SetActive(false);
        mChargeBar.value = 0;
    }

    /// <summary>
    /// UIProgressBar.current is the bar that raised the change. Past 0.95 the arrow is armed: the
    /// arrow bar resets and hides, the halos show and the aim sound plays.
    /// </summary>
    public void OnArrowChange()
    {
        if (mArrowBar != null && mArrowBar.gameObject.activeSelf)
        {
            Single value = UIProgressBar.current.value;
            if (value > 0.95)
            {
                mArrowBar.value = 0;
                mArrowBar.gameObject.SetActive(false);
                mChargeBarHalo.gameObject.SetActive(true);
                mChargeBarThumbHalo.gameObject.SetActive(true);
                mChargeBarHint.gameObject.SetActive(false);
                mUseArrow = true;

                PlayArrowOnSound();

                // Retargets the live touch to the charge bar's Foreground and sends it a press, so
                // the same drag keeps moving the charge bar.
                UICamera.currentTouch.current = mChargeBar.transform.Find("Foreground").gameObject;
                UICamera.current.ProcessTouch(true, false);
                UICamera.currentTouch.current.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private void PlayArrowOnSound()
    {
        if (mArrowOnSoundName != String.Empty)
        {
            AudioClip clip = Resources.Load(mArrowOnSoundName) as AudioClip;
            GameUtility.PlaySound(clip, false, mChargeBar.gameObject);
        }
    }

    /// <summary>
    /// Does nothing outside hunt mode.
    /// </summary>
    public void HuntArrowActive()
    {
        if (mHuntMode)
        {
            PlayArrowOnSound();
            mChargeBarHalo.gameObject.SetActive(true);
            mChargeBarThumbHalo.gameObject.SetActive(true);
        }
    }
}
