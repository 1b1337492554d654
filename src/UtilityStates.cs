/*
 * Reusable IEnumerable states for StateMachine: scaled and real-time delays, and an eased move of
 * a GameObject's local position.
 */
using UnityEngine;
using System.Collections;

public class UtilityStates
{
    public static IEnumerable Delay(float delayTime)
    {
        while(delayTime > 0)
        {
            delayTime -= Time.deltaTime;
            yield return StateMachine.InnerState.OnUpdate;
        }
        yield return StateMachine.InnerState.OnExit;
    }

    public static IEnumerable RealDelay(float delayTime)
    {
        while (delayTime > 0)
        {
            delayTime -= RealTime.deltaTime;
            yield return StateMachine.InnerState.OnUpdate;
        }
        yield return StateMachine.InnerState.OnExit;
    }

    public static IEnumerable StateMoving(GameObject go, Vector3 from, Vector3 to, float transitionTime) 
	{
		Vector3 direction = to - from;

		float distance = direction.magnitude;
		// When from equals to, the distance is zero and the direction stays zero.
		if (distance > 0f)
			direction /= distance;

		float time = 0;
        while (time < transitionTime) 
        {
			float t = time / transitionTime;
			// Cosine easing: t of 0, 0.5 and 1 gives 0, 0.5 and 1, with a slow start and end; t =
			// 0.25 gives about 0.146.
			t = Mathf.Cos(t * Mathf.PI) * 0.5f + 0.5f;
			t = 1 - t;

			go.transform.localPosition = from + direction * distance * t;

            yield return StateMachine.InnerState.OnUpdate;
			time += Time.deltaTime;
		}

		// The loop stops once time reaches transitionTime, before the last eased position hits to,
		// so to is set explicitly at the end.
		go.transform.localPosition = to;
        yield return StateMachine.InnerState.OnExit;
	}
}
