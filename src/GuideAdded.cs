/*
 * Hands the loaded Guideboard UI to the Guide: moves itself under the first UIRoot, destroys its
 * old parent and calls GuideUILoaded.
 */
using UnityEngine;

public class GuideAdded : MonoBehaviour 
{
	private void Start()
	{
		if( UIRoot.list.Count > 0 )
		{
			UIRoot root = UIRoot.list[0];
			Transform parent = this.transform.parent; 
			Guide guide = root.GetComponentInChildren<Guide>();
			GameUtility.SetParent(this.transform, root.transform);
			DestroyImmediate(parent.gameObject);
			guide.GuideUILoaded();
		}
	}
}
