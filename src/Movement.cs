using UnityEngine;

public class Movement  {
	//Controller the object to fling out - projectile motion
	public static System.Collections.IEnumerable Fling(GameObject obj, Vector3 targetPos, float duration, float gravity) {
        // Calculate the Acceleration
        Vector3 pos = obj.transform.localPosition;
        Vector3 accleration = new Vector3(0,gravity,0);
        // Chosen so that pos + v*T + 0.5*a*T^2 equals targetPos at T = duration.
        Vector3 velocity = (targetPos - pos) / duration - 0.5f * accleration * duration;
        float timer = 0;
        while (timer < duration) {
			// set current movement status
            obj.transform.localPosition = pos
                    + velocity * timer
                    + 0.5f * accleration * timer * timer;
			// set next movement timer
			float timeslice = Time.deltaTime;
			timer += timeslice;
			yield return StateMachine.InnerState.OnUpdate;
        }
        // The last step usually overshoots duration, so the end point is set exactly.
        obj.transform.localPosition = targetPos;
    }
	
	//Contoller the object to drop down in Free Fall
	public static System.Collections.IEnumerable FreeFall(GameObject obj, Vector3 velocity, float duration, Vector3 gravity) {
		Vector3 pos = obj.transform.localPosition;
        float timer = 0;
        while (timer < duration) {
			float timeslice = Time.deltaTime;
			pos += velocity * timeslice;
			velocity += timeslice * gravity;
			obj.transform.localPosition = pos;
			timer += timeslice;
			yield return StateMachine.InnerState.OnUpdate;
        }
    }
}
