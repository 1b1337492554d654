/*
 * Lays out pooled StoreItem tiles in a scrolling grid of one or more rows and animates them
 * sliding in and out from the right. Callers take tiles with AddItem and initialize them, then
 * call Reposition to place and reveal every used tile. Clear marks all tiles unused and queues a
 * slide-out. Transitions run as iterators on a StateMachine that Update advances each frame.
 * Update also shows the left and right arrows only when content extends beyond the visible panel
 * on that side.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StoreList : MonoBehaviour {
  [SerializeField] private GameObject StoreItemTemplate;
  [SerializeField] private UIScrollView Scroll;
  [SerializeField] private UIGrid Grid;
  [SerializeField] private UISprite ArrowLeft;
  [SerializeField] private UISprite ArrowRight;
  [SerializeField] private UIButtonRumble ButtonBack;
  [SerializeField] private float TopBorder;
  private UIWidget mListBackground;
  private UIPanel mScrollPanel;
  /// <summary>
  /// mItems is the whole pool, including unused tiles. mActiveItems holds the tiles placed by the
  /// last reveal, and StateClearing empties it.
  /// </summary>
  private List<StoreItem> mItems = new List<StoreItem>();
  private List<StoreItem> mActiveItems = new List<StoreItem>();
  private int mNumRows = 2;
  private float mWidthCoeff = 300.0f;
  private float mHeightCoeff = 340.0f;
  private StateMachine mStateMachine = new StateMachine();
  [SerializeField] private float TransitionTime = 0.5f;
  [SerializeField] private float TransitionAngle = 30.0f;
  [SerializeField] private float TransitionLastSecondSpeed = 360.0f;

  void Start() {
    mListBackground = Grid.GetComponent<UIWidget>();
    mScrollPanel = Scroll.GetComponent<UIPanel>();
  }

  void Update() {
    mStateMachine.Update();

    // l and r are the panel's visible edges in content space. For example, a 1000-wide panel at
    // clipOffset.x 500 gives l = 0, so no left arrow; r = 1000 exceeds a 900-wide background, so
    // no right arrow.
    float l = mScrollPanel.clipOffset.x - (mScrollPanel.width * 0.5f);
    float r = l + mScrollPanel.width;
    if (l > 0.0f) {
      ArrowLeft.gameObject.SetActive(true);
    } else {
      ArrowLeft.gameObject.SetActive(false);
    }

    if (r < mListBackground.width) {
      ArrowRight.gameObject.SetActive(true);
    } else {
      ArrowRight.gameObject.SetActive(false);
    }
  }

  public StoreItem AddItem() {
    return Grab();
  }

  public void Clear() {
    // Tiles become reusable by Grab at once, while their slide-out runs later as a queued state.
    foreach (StoreItem item in mItems) {
      item.used = false;
    }
    mStateMachine.PushState(StateClearing());
  }

  public void Reposition(int numRows = 2) {
    mStateMachine.PushState(StateRevealing(numRows));
  }

  public void Resize(bool larger) {
    mStateMachine.PushState(StateResizing(larger));
  }

  public void ShowButtonBack(EventDelegate callback) {
    ButtonBack.gameObject.SetActive(true);
    // Each call adds another handler, and only HideButtonBack removes them, all at once.
    ButtonBack.onClick.Add(callback);
  }

  public void HideButtonBack() {
    ButtonBack.gameObject.SetActive(false);
    ButtonBack.onClick.Clear();
  }

  public void RefreshOwnership(ushort kind, bool owned, bool equipped) {
    // Every pooled tile with a matching kind is updated, used or not.
    foreach (StoreItem item in mItems) {
      if (item.GetKind() == kind) {
	item.RefreshOwnership(owned, equipped);
      }
    }
  }

  /// <summary>
  /// Reuses the first unused tile in pool order. Otherwise it clones the template, parents it under
  /// the grid and keeps it inactive until RevealItem.
  /// </summary>
  private StoreItem Grab() {
    foreach (StoreItem item in mItems) {
      if (!item.used) {
        item.used = true;
        return item;
      }
    }

    GameObject go = Instantiate(StoreItemTemplate) as GameObject;
    StoreItem newItem = go.GetComponent<StoreItem>();
    go.SetActive(false);
    GameUtility.SetParent(newItem.transform, Grid.transform);
    mItems.Add(newItem);
    return newItem;
  }

  private IEnumerable StateClearing() {
    UIPanel panel = Scroll.GetComponent<UIPanel>();
    float screenWidth = panel.width;
    float visibleL = panel.clipOffset.x - (screenWidth * 0.5f);
    float visibleR = visibleL + panel.width;
    int count = 0;
    // The first pass moves only tiles at index % mNumRows == 0 that overlap the visible range.
    // Off-screen tiles are not tweened; they are simply deactivated at the end.
    foreach (StoreItem item in mActiveItems) {
      if (count % mNumRows == 0) {
        float l = item.transform.localPosition.x - (Grid.cellWidth * 0.5f);
        float r = l + Grid.cellWidth;
        if (l < visibleR && r > visibleL) {
          ClearItem(item, screenWidth);
        }
      }
      ++count;
    }

    yield return UtilityStates.Delay(TransitionTime * 0.5f);

    count = 0;
    foreach (StoreItem item in mActiveItems) {
      // With one row no index leaves remainder 1, so this pass moves nothing.
      if (count % mNumRows == 1) {
        float l = item.transform.localPosition.x - (Grid.cellWidth * 0.5f);
        float r = l + Grid.cellWidth;
        if (l < visibleR && r > visibleL) {
          ClearItem(item, screenWidth);
        }
      }
      ++count;
    }

    yield return UtilityStates.Delay(TransitionTime);

    foreach (StoreItem item in mItems) {
      item.gameObject.SetActive(false);
    }
    mActiveItems.Clear();
  }

  private IEnumerable StateRevealing(int numRows) {
    mNumRows = numRows;

    List<StoreItem> firstRow = new List<StoreItem>();
    List<StoreItem> secondRow = new List<StoreItem>();
    int count = 0;
    // Used tiles are split by index: remainder 0 goes to the first row and any other remainder to
    // the second. Every used tile is also recorded in mActiveItems for the next StateClearing.
    foreach (StoreItem item in mItems) {
      if (item.used) {
        if (count % numRows == 0) {
          firstRow.Add(item);
        } else {
          secondRow.Add(item);
        }

        mActiveItems.Add(item);
        ++count;
      }
    }

    // The column step is (-0.7 * rows + 2.4) * 300, truncated to int: about 300 for two rows and
    // about 510 for one. For example, five tiles in two rows take ceil(5/2) = 3 columns, about 900
    // units wide.
    mListBackground.width = Mathf.CeilToInt ((float)count / (float)numRows) * (int)((-0.7f * mNumRows + 2.4f) * mWidthCoeff);
    Scroll.ResetPosition();

    float screenWidth = mScrollPanel.width;
    count = 0;
    foreach (StoreItem item in firstRow) {
      RevealItem(item, screenWidth, 0, count);
      ++count;
    }

    // The second row starts a quarter of TransitionTime after the first. Each row then gets its
    // closing rumble call at the same offset.
    yield return UtilityStates.Delay(TransitionTime * 0.25f);

    count = 0;
    foreach (StoreItem item in secondRow) {
      RevealItem(item, screenWidth, 1, count);
      ++count;
    }

    yield return UtilityStates.Delay(TransitionTime * 0.5f);

    foreach (StoreItem item in firstRow) {
      item.Rumbler.SetRumbling(0.0f, TransitionLastSecondSpeed);
    }

    yield return UtilityStates.Delay(TransitionTime * 0.25f);

    foreach (StoreItem item in secondRow) {
      item.Rumbler.SetRumbling(0.0f, TransitionLastSecondSpeed);
    }
  }

  private IEnumerable StateResizing(bool larger) {
    if (larger) {
      // Only the left anchor's relative position changes. A larger list starts further left.
      GetComponent<UIWidget>().leftAnchor.relative = 0.14f;
    } else {
      GetComponent<UIWidget>().leftAnchor.relative = 0.42f;
    }
    yield return StateMachine.InnerState.OnExit;
  }

  private void ClearItem(StoreItem item, float screenWidth) {
    Vector3 end = item.transform.localPosition;
    // Slides the tile 1.5 panel widths to the right over TransitionTime, the reverse of
    // RevealItem's path.
    end.x += screenWidth * 1.5f;
    TweenPosition.Begin(item.gameObject, TransitionTime, end);
    item.Rumbler.SetRumbling(-TransitionAngle, 0.0f);
  }

  private void RevealItem(StoreItem item, float screenWidth, int row, int column) {
    float w = (-0.7f * mNumRows + 2.4f) * mWidthCoeff;
    // Rows are spaced mHeightCoeff apart, with a top offset of TopBorder for two rows and 2 *
    // TopBorder for one.
    float offsetY = TopBorder * (3 - mNumRows);
    Vector3 end = new Vector3(column * w + w * 0.5f, (-row) * mHeightCoeff - offsetY, 0.0f);
    Vector3 start = end;
    // The tile starts 1.5 panel widths to the right of its slot and tweens back in, so it enters
    // from off screen.
    start.x += screenWidth * 1.5f;
    item.gameObject.SetActive(true);
    item.gameObject.transform.localPosition = start;
    TweenPosition.Begin(item.gameObject, TransitionTime, end);
    // Refresh is called here, so tile data must be initialized before Reposition is called.
    item.Refresh();
    item.Rumbler.SetRumbling(TransitionAngle, 0.0f);
  }
}
