/*
 * Lays out one BossOverview per boss level side by side under ViewRoot, each placed Offset units
 * to the right of the one before. Update shows the left and right scroll arrows from the draggable
 * camera's x position. Reposition brings the first card in with a tween from a rotated, enlarged
 * start.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossList : MonoBehaviour
{
	[SerializeField] private GameObject OverviewTemplate;
	[SerializeField] public Transform ViewRoot;
	[SerializeField] private UISprite ArrowLeft;
	[SerializeField] private UISprite ArrowRight;
	[SerializeField] public UIDraggableCamera DraggableCamera;
	[SerializeField] private int Offset = 1427;

	private List<BossOverview> mItems = new List<BossOverview>();

	public void Initialize(BossFight.HandleLevelsData onCreateSquad, BossFight.HandleLevelsData onJoinSquad)
	{
		// Only boss levels get a card. With Offset 1427 the cards sit at x 0, 1427 and 2854.
		int offset = 0;
		foreach (var levelsData in LevelsDataManager.GetDataList().Values)
		{
			if (levelsData.mIsBoss)
			{
				GameObject overviewObj = Instantiate(OverviewTemplate) as GameObject;
				GameUtility.SetParent(overviewObj.transform, ViewRoot.transform);
				overviewObj.transform.localPosition = new Vector3(offset, 0.0f, 0.0f);
				offset += Offset;

				BossOverview overview = overviewObj.GetComponent<BossOverview>();
				overview.SetData(levelsData, onCreateSquad, onJoinSquad);
				
				mItems.Add(overview);
			}
		}
	}

	void Update()
	{
		float currentPos = DraggableCamera.transform.localPosition.x;
		// Each arrow hides within half a card of its end. With three cards, the left arrow shows
		// when x > 713.5 and the right arrow when x < 2140.5 (1.5 × 1427).
		ArrowLeft.gameObject.SetActive(currentPos > Offset * 0.5f);
		ArrowRight.gameObject.SetActive(currentPos < (ViewRoot.childCount - 1.5f) * Offset);
	}

	public void Reposition()
	{
		DraggableCamera.transform.localPosition = this.ViewRoot.transform.localPosition;
		// Uses mItems[0], so Initialize must already have added at least one boss card.
		mItems[0].transform.localPosition = new Vector3(-1200.0f, -400.0f, 0.0f);
		mItems[0].transform.localEulerAngles = new Vector3(0.0f, 0.0f, 110.0f);
		mItems[0].transform.localScale = new Vector3(3.0f, 3.0f, 1.0f);
		TweenPosition.Begin(mItems[0].gameObject, 0.5f, Vector3.zero);
		TweenRotation.Begin(mItems[0].gameObject, 0.5f, Quaternion.identity);
		TweenScale.Begin(mItems[0].gameObject, 0.5f, Vector3.one);
	}
}
