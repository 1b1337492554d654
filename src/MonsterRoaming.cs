/*
 * Makes an enemy drift to random x targets while its owner is riding. Start registers the script
 * in a shared list and begins the first move. The state machine then alternates a roam with a
 * random pause, and target picking checks every live instance so that roaming enemies keep apart.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MonsterRoaming : MonoBehaviour
{
    public Vector2 RoamDuration;
    public Vector2 RoamInterval;

    /// <summary>
    /// Holds every live instance, added in Start and removed in OnDestroy; PickPosition reads their
    /// targets.
    /// </summary>
    static List<MonsterRoaming> mCooperative = new List<MonsterRoaming>();

    EnemyObject mOwner;

    Transform mSelfTransform;

    StateMachine mStateMachine = new StateMachine();

    float mTargetLocation;

    // Use this for initialization
    void Start ()
    {
        mSelfTransform = transform.parent;
        mOwner = mSelfTransform.GetComponent<EnemyObject>();
        mCooperative.Add(this);

        mTargetLocation = PickPosition();
        mStateMachine.PushState(StateRoaming(Random.Range(RoamDuration.x, RoamDuration.y)));
	}

    void OnDestroy()
    {
        mCooperative.Remove(this);
    }

    // Update is called once per frame
    void Update ()
    {
        // The state machine only advances in the riding state, so otherwise roaming pauses
        // mid-move.
        if (mOwner.Target.GetState() == GameEnemy.EnemyState.ES_RIDING)
        {
            mStateMachine.Update();
        }
	}

    IEnumerable StatePreRoaming()
    {
        yield return UtilityStates.Delay(Random.Range(RoamInterval.x, RoamInterval.y));
        mTargetLocation = PickPosition();
        mStateMachine.PushState(StateRoaming(Random.Range(RoamDuration.x, RoamDuration.y)));
    }

    IEnumerable StateRoaming(float time)
    {
        float delta = 0;
        float origin = mSelfTransform.localPosition.x;
        float location = origin;

        while (delta < time)
        {
            delta += Time.deltaTime;
            float t = delta / time;
            // Cosine easing: eased t = 0.5 - 0.5 cos(pi t), giving 0 at the start, 0.5 halfway and
            // 1 at the end, with zero speed at both ends.
            t = Mathf.Cos(t * Mathf.PI);
            t *= -0.5f;
            t += 0.5f;

            location = (mTargetLocation - origin) * t + origin;

            Vector3 pos = mSelfTransform.localPosition;
            pos.x = location;
            mSelfTransform.localPosition = pos;

            yield return StateMachine.InnerState.OnUpdate;
        }

        mStateMachine.PushState(StatePreRoaming());
    }

    static float PickPosition()
    {
        float targetlocation = 0;
        // Makes up to 100 draws in -1000 to 1000 and keeps the first that is at least 200 from
        // every registered target, this instance's own included; if none passes, the last draw is
        // returned.
        for (int index = 0; index < 100; ++index)
        {
            targetlocation = Random.Range(-1000.0f, 1000.0f);

            bool legit = true;
            foreach (MonsterRoaming item in mCooperative)
            {
                if (Mathf.Abs(targetlocation - item.mTargetLocation) < 200.0f)
                {
                    legit = false;
                }
            }

            if (legit == true)
            {
                break;
            }
        }

        return targetlocation;
    }
}
