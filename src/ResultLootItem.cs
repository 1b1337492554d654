using UnityEngine;

/// <summary>
/// Holds one loot row's labels: its name and two value columns.
/// </summary>
public class ResultLootItem : MonoBehaviour
{
	public UILabel	Name;
	public UILabel	Column1;
	public UILabel	Column2;
}
