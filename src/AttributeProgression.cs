/*
 * Fills a name label, a meter whose right anchor is set to value/maxValue (full when maxValue is
 * at most 0.1), and a "value/max" label.
 */
using UnityEngine;

public class AttributeProgression : MonoBehaviour 
{
	public UILabel Name;
	
	public UISprite Meter;
	
	public UILabel Number;
	
	
	public void Initialize(string name, float value, float maxValue)
	{
		Name.text = name;
		
		
		if(maxValue <= 0.1f)
			Meter.rightAnchor.relative = 1;
		else
			Meter.rightAnchor.relative = value / maxValue;
		
		
		Number.text = value.ToString() + "/" + maxValue;
	}
}
