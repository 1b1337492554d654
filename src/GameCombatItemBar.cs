/*
 * Shows one combat item button with its remaining count, a cool-down overlay and a one-shot use
 * animation. Clicks go to the callback given to InitializeEvent. SetItemUsed stores the new count
 * and cool time, which Update counts down every frame while the button's collider stays off.
 */
using UnityEngine;
using System;

public class GameCombatItemBar : MonoBehaviour
{
    private UIButtonRumble mButton;

    [SerializeField]
    private UISprite mBackground;
    [SerializeField]
    private UISprite mIcon;
    [SerializeField]
    private UISprite mEffect;
    [SerializeField]
    private UILabel mAmountText;
    [SerializeField]
    private UISprite mCoolDownMask;
    [SerializeField]
    private UILabel mCoolDownText;

    private Int32 mAmount;
    private float mCoolDown;
    private float mCoolTime;

    /// <summary>
    /// Caches the button that UpdateCoolDown re-enables, hooks the effect's end, and hides the bar
    /// until SetActive shows it.
    /// </summary>
    void Start()
    {
        mButton = GetComponent<UIButtonRumble>();

        mEffect.GetComponent<UISpriteAnimation>().onFinished.Add(new EventDelegate(SpriteAnimationFinished));
        mEffect.gameObject.SetActive(false);

        mCoolDownText.gameObject.SetActive(false);
        mCoolDownMask.gameObject.SetActive(false);

        gameObject.SetActive(false);
    }

    void Update()
    {
        UpdateCoolDown();
    }

    public void InitializeEvent(EventDelegate onUse)
    {
        GetComponent<UIButtonRumble>().onClick.Add(onUse);
    }

    /// <summary>
    /// Skill 0 changes nothing. Otherwise a max amount of 0 becomes -1, an unlimited item whose
    /// count label is hidden.
    /// </summary>
    public void SetSkillItem(UInt16 skill)
    {
        if (skill != 0)
        {
            DataStructure.SkillData data = SkillDataManager.GetData(skill);
            mIcon.spriteName = "Icon_" + data.mResourceName;
            mAmount = data.mMaxAmount != 0 ? data.mMaxAmount : -1;

            if (mAmount < 0)
            {
                mAmountText.gameObject.SetActive(false);
            }
            else
            {
                mAmountText.text = mAmount.ToString();
            }

            mCoolDown = data.mCoolDown;
            mCoolTime = 0;
        }
    }

    /// <summary>
    /// Two uses with a full 10-second cool-down; going through SetItemUsed locks the button and
    /// shows the overlay at once.
    /// </summary>
    public void SetHuntItem()
    {
        mIcon.spriteName = "Icon_Shower_1";
        mAmount = 2;

        mCoolDown = 10;
        mCoolTime = 10;
        SetItemUsed((Int16)mAmount, mCoolTime);
    }

    /// <summary>
    /// Hides and rewinds the animation that just ended, so the next UseItem plays it from its first
    /// frame.
    /// </summary>
    public void SpriteAnimationFinished()
    {
        UISpriteAnimation.current.gameObject.SetActive(false);
        UISpriteAnimation.current.Reset();
    }

    /// <summary>
    /// Stays hidden once the amount is 0, whatever is asked.
    /// </summary>
    public void SetActive(Boolean active)
    {
        gameObject.SetActive(active && mAmount != 0);
    }

    public void UseItem()
    {
        mEffect.gameObject.SetActive(true);
    }

    /// <summary>
    /// An amount of 0 hides the bar and returns. A positive cool time disables clicks, shows mask
    /// and countdown and puts the icon below the background.
    /// </summary>
    public void SetItemUsed(Int16 amount, Single coolTime)
    {
        mAmount = amount;
        mCoolTime = coolTime;

        if (mAmount == 0)
        {
            gameObject.SetActive(false);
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
            GetComponent<Collider>().enabled = false;
            mCoolDownText.gameObject.SetActive(true);
            mCoolDownMask.gameObject.SetActive(true);
            mIcon.depth = mBackground.depth - 1;
        }
    }

    /// <summary>
    /// The fill is remaining over total, so 3 of 10 s gives 0.3. Below zero the button is
    /// re-enabled and pops from 1.2 scale back to 1 over 0.3 s.
    /// </summary>
    void UpdateCoolDown()
    {
        if (mCoolTime > 0)
        {
            Single percent = mCoolTime / mCoolDown;
            mCoolDownMask.fillAmount = percent;
            mCoolDownText.text = mCoolTime.ToString("N0");

            mCoolTime -= Time.deltaTime;
            if (mCoolTime < 0)
            {
                mCoolTime = 0;
                mButton.GetComponent<Collider>().enabled = true;
                mButton.transform.localScale = new Vector3((Single)1.2, (Single)1.2, (Single)1);
                TweenScale.Begin(mButton.gameObject, (Single)0.3, Vector3.one);
                mCoolDownText.gameObject.SetActive(false);
                mCoolDownMask.gameObject.SetActive(false);
                mIcon.depth = mBackground.depth + 1;
            }
        }
    }
}
