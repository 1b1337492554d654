/*
 * Plays a reward chest sequence on NGUI widgets. The chest drops in and cross-fades from closed to
 * open with a glow. The reward and bonus numbers then rise into view and fly to the wallet label
 * while it counts up. StateTriggering chains the private states in a fixed order, and later steps
 * read labels set by earlier ones, such as the wallet text parsed during accumulation. Show
 * instantiates the prefab under the first UIRoot, and Update advances mStateMachine every frame.
 */
using UnityEngine;
using System.Collections;


public class Chest : MonoBehaviour
{
    public UITexture Closed;
    public UITexture Opened;
    public UITexture Glowing;
    public UILabel Rewards;
    public UILabel Bonus;
    public UILabel Wallet;
    public WindowDropIn DropIn;

    public float ChestUncoverDuration = 1.0f;
    public float NumberRevealDuration = 0.5f;
    public float AccumulatingDuration = 0.5f;
    public float RewardsNumberElevation = 150;
    public float BonusNumberElevation = 100;

    /// <summary>
    /// Advanced once per frame from Update.
    /// </summary>
    private StateMachine mStateMachine = new StateMachine();

	private void Start ()
    {
	
	}
	
	private void Update ()
    {
        mStateMachine.Update();
	}

    public IEnumerable StateTriggering(int rewards, int bonus)
    {
        // Starts the wallet at the account's coin count less both amounts, so adding rewards plus
        // bonus in StateAccumulating brings it back to that count; e.g. 1000 coins with 80 and 20
        // shows 900.
        Wallet.text = (SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mCoin - (uint)rewards - (uint)bonus).ToString();

        gameObject.SetActive(true);

        yield return StateDroppingIn();
        yield return StateUnboxing();
        yield return StateRevealingRewards(rewards, bonus);
        yield return StateAccumulating(rewards + bonus);
        yield return UtilityStates.Delay(0.5f);

        TweenAlpha.Begin(gameObject, 0.3f, 0.0f);
    }

    private IEnumerable StateDroppingIn()
    {
        DropIn.gameObject.SetActive(true);
        DropIn.DropIn(null);
        yield return UtilityStates.Delay(1.0f);
    }

    private IEnumerable StateUnboxing()
    {
        Opened.gameObject.SetActive(true);
        Closed.gameObject.SetActive(true);
        Glowing.gameObject.SetActive(true);

        float time = 0.0f;
        while(time < ChestUncoverDuration)
        {
            time += Time.deltaTime;

            float t = time / ChestUncoverDuration;
            if(t > 1.0f)
            {
                t = 1.0f;
            }

            // Glow stays at zero for the first half, then ramps from 0 to 1, and squaring eases it
            // in; at t = 0.75, tGlow is 0.5 and glow alpha 0.25, while closed is 0.25 and opened
            // 0.75.
            float tGlow = (t - 0.5f) * 2;
            if(tGlow < 0.0f)
            {
                tGlow = 0.0f;
            }

            Closed.alpha = 1.0f - t;
            Opened.alpha = t;
            Glowing.alpha = tGlow * tGlow;

            yield return StateMachine.InnerState.OnUpdate;
        }

        Closed.gameObject.SetActive(false);

        // Start glowing popping animation
        Glowing.GetComponent<TweenAlpha>().enabled = true;
    }

    private IEnumerable StateRevealingRewards(int rewards, int bonus)
    {
        Rewards.text = rewards.ToString();
        Bonus.text = bonus.ToString();

        Rewards.gameObject.SetActive(true);

        Vector3 to = Rewards.transform.localPosition;
        to.y += RewardsNumberElevation;

        Rewards.alpha = 0.0f;
        TweenPosition.Begin(Rewards.gameObject, NumberRevealDuration, to);
        TweenAlpha.Begin(Rewards.gameObject, NumberRevealDuration, 1.0f);
        // The bonus reveal begins halfway through the rewards reveal; the later 1.5× wait outlasts
        // the bonus tweens by half a reveal.
        yield return UtilityStates.Delay(NumberRevealDuration * 0.5f);

        Bonus.gameObject.SetActive(true);

        to = Bonus.transform.localPosition;
        to.y += BonusNumberElevation;

        Bonus.alpha = 0.0f;
        TweenPosition.Begin(Bonus.gameObject, NumberRevealDuration, to);
        TweenAlpha.Begin(Bonus.gameObject, NumberRevealDuration, 1.0f);
        yield return UtilityStates.Delay(NumberRevealDuration * 1.5f);        
    }

    private IEnumerable StateAccumulating(int total)
    {
        yield return UtilityStates.Delay(AccumulatingDuration);

        TweenPosition.Begin(Rewards.gameObject, AccumulatingDuration, Wallet.transform.localPosition);
        TweenPosition.Begin(Bonus.gameObject, AccumulatingDuration, Wallet.transform.localPosition);

        // Fading over twice the flight time leaves the labels about half faded when they reach the
        // wallet and the count-up starts.
        TweenAlpha.Begin(Rewards.gameObject, AccumulatingDuration * 2.0f, 0.0f);
        TweenAlpha.Begin(Bonus.gameObject, AccumulatingDuration * 2.0f, 0.0f);

        yield return UtilityStates.Delay(AccumulatingDuration);

        float time = 0.0f;

        int sum = int.Parse(Wallet.text);
        
        while(time < AccumulatingDuration)
        {
            time += Time.deltaTime;

            float t = time / AccumulatingDuration;
            if(t > 1.0f)
            {
                t = 1.0f;
            }

            // E.g. wallet 900, total 100 and t = 0.5 show 950; t is clamped, so the last frame
            // shows exactly sum + total.
            int amount = sum + (int)(total * t);
            Wallet.text = amount.ToString();

            yield return StateMachine.InnerState.OnUpdate;
        }

        // Sets the final value even when AccumulatingDuration is zero and the loop body never
        // runs.
        Wallet.text = (sum + total).ToString();
    }

    public static Chest Show()
    {
        GameObject go = Instantiate(Resources.Load("Objects/UI/Chest")) as GameObject;
        // Without a UIRoot the instance stays unparented where Instantiate put it.
        if (UIRoot.list.Count > 0)
        {
            UIRoot root = UIRoot.list[0];
            GameUtility.SetParent(go.transform, root.transform);
        }
        return go.GetComponent<Chest>();
    }
}
