/*
 * Relays a named method call to mTarget, tolerating missing receivers.
 */
using UnityEngine;

public class AnimationMessage : MonoBehaviour
{
	public GameObject mTarget;

	public void TransmitMessage(string methodName)
	{
		mTarget.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
	}
}
