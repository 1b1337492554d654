/*
 * Keeps a single loading indicator alive. Show instantiates the prefab from Resources on first use
 * and activates it, and Hide deactivates it. OnDestroy clears the static reference so the next
 * Show loads a fresh copy.
 */
using UnityEngine;

public class LoadingIndicator : MonoBehaviour
{
    private static LoadingIndicator Instance = null;

	// Use this for initialization
	void Start ()
    {
        // 별도로 loading indicator를 최상위 UI 아래에 놓음
        if (UIRoot.list.Count > 0)
        {
            UIRoot root = UIRoot.list[0];
            GameUtility.SetParent(transform, root.transform);
        }
	}

    void OnDestroy()
    {
        Instance = null;
    }

    public static void Show()
    {
        if (Instance == null)
            Instance = (GameObject.Instantiate(Resources.Load("Objects/UI/LoadingIndicator")) as GameObject).GetComponent<LoadingIndicator>();

        Instance.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        Instance.gameObject.SetActive(false);
    }
}
