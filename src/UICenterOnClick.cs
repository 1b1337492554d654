using UnityEngine;

/// <summary>
/// Attaching this script to a collider inside a scroll view makes it possible to center the view on the clicked object.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Center Scroll View on Click")]
public class UICenterOnClick : MonoBehaviour
{
	void OnClick ()
	{
		UICenterOnChild c = NGUITools.FindInParents<UICenterOnChild>(gameObject);
		UIPanel p = NGUITools.FindInParents<UIPanel>(gameObject);
		
		// UICenterOnChild takes precedence. When it is disabled, the click does nothing.
		if (c != null)
		{
			if (c.enabled) c.CenterOn(transform);
		}
		else if (p != null && p.clipping != UIDrawCall.Clipping.None)
		{
			UIScrollView sv = p.GetComponent<UIScrollView>();

			if (sv != null)
			{
				// Moving the panel by this negated offset brings the clicked object to the panel's
				// origin.
				Vector3 pos = -p.cachedTransform.InverseTransformPoint(transform.position);
				
				// Axes that cannot scroll keep their current position.
				if (!sv.canMoveHorizontally) pos.x = p.cachedTransform.localPosition.x;
				if (!sv.canMoveVertically) pos.y = p.cachedTransform.localPosition.y;
				
				SpringPanel.Begin(p.cachedGameObject, pos, 6f);
			}
		}
	}
}
