/*
 * Animates a reward pickup that pops out, bounces, then flies to a target and reports its score.
 * GetScore and GetCoin split a total into prefab instances worth at most MaxScore each. Initialize
 * sizes each instance by its share and pushes three coroutine states onto a StateMachine that
 * Update ticks. The states are a ballistic drop with bounces, a constant-acceleration flight to
 * the target, and a last state that raises OnFlyEnd with the score and destroys the object. Each
 * state yields OnUpdate while it animates and OnExit when it is done.
 */
using UnityEngine;
using System.Collections;

public class DropFly : MonoBehaviour
{
    public delegate void FlyEndHander( int score );

    /// <summary>
    /// Raised only from StateDestroying, with the instance's own share of the score; the static
    /// helpers subscribe the hunt bar's AddScore or AddCoin here.
    /// </summary>
    public  event FlyEndHander  OnFlyEnd = null;

    /// <summary>
    /// Cap on the score one instance carries; 0 means no cap, so one instance takes the whole total
    /// and keeps size 1.
    /// </summary>
    public int      MaxScore = 30;
    public int      OneSizeScore = 20;

    Vector2         TargetPostion;
    float           FlyEndScale = 1.0f;

    float           InitialScale;

    Vector2         DropOffset = Vector2.zero;
    /// <summary>
    /// Local units per second squared; the negative y pulls the drop down.
    /// </summary>
    Vector2         Gravity = new Vector2( 0.0f, -2000.0f );
    float           DropDuration = 0.8f;
    float           Restitution = 0.4f;

    /// <summary>
    /// Bounces allowed before the drop stops: the landing whose count exceeds this ends the drop,
    /// so 2 gives three landings.
    /// </summary>
    int             NumStutters = 2;
    float           DropStay = 0.3f;

    float           InititalRotate = -270.0f;

    /// <summary>
    /// Sets the flight duration from the straight-line distance to the target.
    /// </summary>
    float           FlyAvgSpeed = 1500.0f;
    Vector2         FlyAcceleration = new Vector2( 0.0f, 4000.0f );
    float           FlyEndlRotate = 80.0f;

    int             mScore;

    StateMachine    mStateMachine = new StateMachine();

    float           mSize = 1.0f;

    void Update()
    {
        mStateMachine.Update();
    }

    public void Initialize( int score, Vector3 target )
    {
        mScore = score;

        if( MaxScore != 0 )
        {
            // Size is the capped score in units of OneSizeScore: with 30 and 20, a score of 30
            // gives 1.5, 10 gives 0.5 and 50 is capped to 1.5.
            mSize = (float)Mathf.Min( score, MaxScore ) / (float)OneSizeScore;
        }
        else
        {
            mSize = 1.0f;
        }

        TargetPostion = new Vector3( target.x, target.y );

        // Pushed in the order drop, fly, destroy.
        mStateMachine.PushState( StateDrop() );
        mStateMachine.PushState( StateFly() );
        mStateMachine.PushState( StateDestroying() );
    }

    IEnumerable StateDrop()
    {
        int landings = 0;
        bool animating = true;
      
        Vector2 position = transform.localPosition;          // focusing point
        Vector2 endPos = position + DropOffset;

        // Launch speed chosen so the ballistic arc ends at DropOffset after exactly DropDuration:
        // with a zero offset, gravity -2000 and 0.8 s, speed.y = (0 + 0.5*2000*0.64)/0.8 = 800
        // upward, and it comes back to its start height.
        Vector2 speed = ( DropOffset - 0.5f * Gravity * DropDuration * DropDuration ) / DropDuration;

        bool firstTime = true;

        // scale
        float scale = InitialScale;
        float endScale = mSize;
        // Scale and rotation move linearly over the first arc only and are snapped to their end
        // values at the first landing.
        float scaleSpeed = ( endScale - scale ) / DropDuration;

        // rotate
        float rotate = InititalRotate;
        float endRotate = 0.0f;
        float rotateSpeed = ( endRotate - rotate ) / DropDuration;

        while( animating )
        {
            float timeslice = Time.deltaTime;
            position = position + speed * timeslice + Gravity * timeslice * timeslice * 0.5f;
            speed += Gravity * timeslice;

            if( firstTime )
            {
                scale += scaleSpeed * timeslice;
                rotate += rotateSpeed * timeslice;
            }

            // Only downward motion counts as a landing, so the frame right after a bounce, when
            // speed.y is already positive, is not counted again.
            if( position.y <= endPos.y && speed.y < 0 )
            {
                if( firstTime )
                {
                    firstTime = false;
                    scale = endScale;
                    rotate = endRotate;
                }

                position.y = endPos.y;

                ++landings;
                if( landings > NumStutters )
                {
                    animating = false;
                }
                else
                {
                    // Reflects the vertical speed and damps it: landing at about -800 with
                    // restitution 0.4 bounces back at 320.
                    speed.y = -speed.y * Restitution;
                }
            }

            transform.localPosition = position;

            // Scaling X by the cosine of the angle fakes a flip about the vertical axis: at -270
            // degrees the cosine is 0, so the drop starts edge-on and widens to full width at 0.
            float realScaleX = scale * Mathf.Cos( rotate * Mathf.Deg2Rad );
            transform.localScale = new Vector3( realScaleX, scale, 1.0f );

            yield return StateMachine.InnerState.OnUpdate;
        }
        
        // Holds the landed drop for DropStay seconds before the fly state takes over.
        yield return UtilityStates.Delay( DropStay );

        yield return StateMachine.InnerState.OnExit;
    }

    IEnumerable StateFly()
    {
        bool animating = true;

        float time = 0.0f;

        Vector2 position = transform.localPosition; // focusing point
        Vector2 endPos = TargetPostion;
        // Duration from distance: 750 units at 1500 per second gives 0.5 s.
        float duration = ( endPos - position ).magnitude / FlyAvgSpeed;
        // Initial velocity chosen so the path under FlyAcceleration reaches the target in that
        // duration: for a target 750 units to the right, speed.y = (0 - 0.5*4000*0.25)/0.5 =
        // -1000, so the drop dips down before it rises.
        Vector2 speed = ( endPos - position - 0.5f * FlyAcceleration * duration * duration ) / duration;

        // scale
        float scale = transform.localScale.x;
        float endScale = FlyEndScale;
        float scaleSpeed = ( endScale - scale ) / duration;
        
        // rotate
        float rotate = 0.0f;
        // Tilts toward the direction of travel; cos(80 degrees) is about 0.17, so the drop arrives
        // narrow.
        float endRotate = ( endPos.x < position.x ) ? -FlyEndlRotate : FlyEndlRotate;
        float rotateSpeed = ( endRotate - rotate ) / duration;

        while( animating )
        {
            float timeslice = Time.deltaTime;
            time += timeslice;
            position = position + speed * timeslice + FlyAcceleration * timeslice * timeslice * 0.5f;
            speed += FlyAcceleration * timeslice;

            scale += scaleSpeed * timeslice;
            rotate += rotateSpeed * timeslice;

            if( time >= duration )
            {
                // Snaps to the exact end values, since frame-stepped integration does not land
                // exactly on the target.
                position = endPos;
                scale = endScale;
                rotate = endRotate;
                animating = false;
            }

            transform.localPosition = position;

            float realScaleX = scale * Mathf.Cos( rotate * Mathf.Deg2Rad );
            transform.localScale = new Vector3( realScaleX, scale, 1.0f );

            yield return StateMachine.InnerState.OnUpdate;
        }

        yield return StateMachine.InnerState.OnExit;
    }

    IEnumerable StateDestroying()
    {
        if( OnFlyEnd != null )
        {
            // Handlers get this instance's share, so a hunt bar receives the total spread over
            // several calls.
            OnFlyEnd( mScore );
        }

        Destroy( gameObject );
        yield return StateMachine.InnerState.OnExit;
    }

    public static void GetScore( int totalScore, Transform parent, Vector3 startPos, Vector3 endPos, GameHuntBar huntBar = null )
    {
        // Splits the total into capped chunks: 70 with MaxScore 30 spawns drops worth 30, 30 and
        // 10. A total of zero or less spawns nothing.
        while( totalScore > 0 )
        {
            GameObject dropObj = Instantiate( Resources.Load( "Objects/Game/Environment/DropFlyScore" ) ) as GameObject;
            DropFly drop = dropObj.GetComponent<DropFly>();

            GameUtility.SetParent( drop.transform, parent );

            // Random.Range on integers excludes its upper bound, so each drop is scattered by -50
            // to 49 units on both axes.
            drop.transform.localPosition = startPos + new Vector3( Random.Range(-50, 50),
                Random.Range(-50,50), 0.0f );
            
            int currentScore = ( drop.MaxScore == 0 || drop.MaxScore >= totalScore ) ? totalScore : drop.MaxScore;
            totalScore -= currentScore;

            drop.Initialize( currentScore, endPos );

            if( huntBar != null )
            {
                // The handler is attached after Initialize, before the drop finishes its flight
                // and raises the event.
                drop.OnFlyEnd += huntBar.AddScore;
            }
        }
    }

    /// <summary>
    /// Works like GetScore, with the coin prefab and the hunt bar's AddCoin as the handler.
    /// </summary>
    public static void GetCoin( int totalScore, Transform parent, Vector3 startPos, Vector3 endPos, GameHuntBar huntBar = null )
    {
        while( totalScore > 0 )
        {
            GameObject dropObj = Instantiate( Resources.Load( "Objects/Game/Environment/DropFlyCoin" ) ) as GameObject;
            DropFly drop = dropObj.GetComponent<DropFly>();

            GameUtility.SetParent( drop.transform, parent );

            drop.transform.localPosition = startPos + new Vector3( Random.Range(-50, 50),
                Random.Range(-50,50), 0.0f );
            
            int currentScore = ( drop.MaxScore == 0 || drop.MaxScore >= totalScore ) ? totalScore : drop.MaxScore;
            totalScore -= currentScore;

            drop.Initialize( currentScore, endPos );

            if( huntBar != null )
            {
                drop.OnFlyEnd += huntBar.AddCoin;
            }
        }
    }
}
