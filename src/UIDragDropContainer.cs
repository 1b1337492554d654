using UnityEngine;

/// <summary>
/// When a widget is dragged and dropped, it will be reparented to the drop object.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Drag and Drop Container")]
public class UIDragDropContainer : MonoBehaviour
{
	/// <summary>
	/// Grid or table that will be repositioned after the item is dropped into this container.
	/// </summary>

	public Transform reparentTarget;
}
