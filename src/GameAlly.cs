using UnityEngine;

using DataStructure;

/// <summary>
/// Only the life values are kept here; Initialize ignores the id.
/// </summary>
public class GameAlly : MonoBehaviour 
{
    private uint mMaxLife = 0;
    private uint mLife = 0;

	// Use this for initialization
	void Start () 
    {
	    
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    public void Initialize(short id)
    {
    }

    public void SetMaxLife(uint maxLife)
    {
        // Setting the maximum also refills current life to full.
        mMaxLife = mLife = maxLife;
    }
}
