/*
 * Shows life as two stacked fill sprites: SetPercent snaps one to the new fraction and Update
 * slides the other after it at FollowSpeed per second, while at or below RiskThreshold the
 * trailing bar becomes a red blink instead.
 */
using UnityEngine;

public class HealthBar : HitPointIndicator
{
    public UISprite mYellow;
    public UISprite mRed;
    public UILabel mText;
    public UISprite mBuff;

    public static float FollowSpeed = 0.3f;
    public static float RiskThreshold = 0.33f;
    public static float BlinkInterval = 0.25f;

    [HideInInspector, SerializeField]
    private float mTime;
    private uint mMaxLife;
    [SerializeField, HideInInspector]
    private float mPercent = 1f;
    [SerializeField, HideInInspector]
    private float mFollowPercent = 1f;

    private void Start()
    {
        mYellow.fillAmount = mPercent;
        mRed.fillAmount = mPercent;
    }

    private void Update()
    {
        if (mPercent > RiskThreshold) {
            if (mFollowPercent > mPercent) {
                mFollowPercent -= FollowSpeed * Time.deltaTime;
                if (mFollowPercent < mPercent) {
                    mFollowPercent = mPercent;
                }
                mRed.fillAmount = mFollowPercent;
            } else if (mFollowPercent < mPercent) {
                mFollowPercent += FollowSpeed * Time.deltaTime;
                if (mFollowPercent > mPercent) {
                    mFollowPercent = mPercent;
                }
                mYellow.fillAmount = mFollowPercent;
            }
        } else {
            // A partly filled red bar is cleared so that blinking toggles it between empty and
            // full every BlinkInterval seconds.
            if (mRed.fillAmount != 0f && mRed.fillAmount != 1f) {
                mRed.fillAmount = 0f;
            }
            mFollowPercent = mPercent;
            mYellow.fillAmount = mPercent;
            mTime += Time.deltaTime;
            if (mTime > BlinkInterval) {
                mRed.fillAmount = 1 - mRed.fillAmount;
                mTime = 0f;
            }
        }
    }

    public override void SetMaxLife(uint maxLife)
    {
        mMaxLife = maxLife;
    }

    public override void SetLife(uint life)
    {
        // Needs SetMaxLife to have set a nonzero maximum first.
        float percent = (float)life / mMaxLife;
        SetPercent(percent);
    }

    public override void SetName(string name)
    {
        mText.text = name;
    }

    public void SetPercent(float percent)
    {
        // A drop snaps yellow down and lets red trail; a rise snaps red up and lets yellow follow.
        // From 1.0 to 0.6 at speed 0.3, red takes about 1.33 s to catch up.
        if (percent < mPercent) {
            mYellow.fillAmount = percent;
        } else {
            mRed.fillAmount = percent;
        }
        mPercent = percent;
    }
}
