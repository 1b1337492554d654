using UnityEngine;

public class Login : MonoBehaviour
{
	public GameObject mRoot;
	
	void Start ()
	{
		// Only logs that the scene started; mRoot is not read here.
		SingletonMonoBehavior<OnScreenLogger>.Instance.LogMessage("Login Start", Color.white);
	}
	
	// Update is called once per frame
	void Update ()
	{

	}

}
