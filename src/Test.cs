/*
 * Pressing T sets key 5 in a dictionary, and pressing G logs how many entries it holds.
 */
using UnityEngine;
using System.Collections.Generic;

public class Test : MonoBehaviour
{
	[SerializeField]
	int mData = 0;
	[SerializeField]
	Dictionary<int, int> mDictionary = new Dictionary<int,int>();

	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.T))
		{
			mDictionary[5] = 5;
		}
        if (Input.GetKeyDown(KeyCode.G))
        {
			Debug.Log(mDictionary.Count);
        }
	}
}
