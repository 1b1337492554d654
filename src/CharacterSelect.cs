/*
 * Looks up the gender toggle panels and the name label under mRoot by child path in Start. It then
 * exposes the toggle states and the entered name, so every query depends on Start having run.
 */
using UnityEngine;

public class CharacterSelect : MonoBehaviour {

	public GameObject mRoot;
	
	protected GameObject mPanelMale;
	protected GameObject mPanelFemale;
	protected UILabel mName;
	
	// Use this for initialization
	private void Start () {
		mPanelFemale = mRoot.transform.Find("Window/PanelFemale").gameObject;
		mPanelMale = mRoot.transform.Find("Window/PanelMale").gameObject;
		mName = mRoot.transform.Find("Window/InputName/Label").GetComponent<UILabel>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Any non-empty text passes, including text made only of spaces.
	/// </summary>
	public bool ValitateName()
	{
		if(mName.text != string.Empty)
		{
			return true;
		}
		return false;
	}

	public bool MaleSelect()
	{
		return mPanelMale.GetComponent<UIToggle>().value;
	}
	public bool FemaleSelect()
	{
		return mPanelFemale.GetComponent<UIToggle>().value;
	}
	public string GetName()
	{
		return mName.text;
	}
}
