/*
 * Writes a vector derived from the gesture manager's RestingPosition into _Eye on each draw call,
 * in the listed panels, whose base material is SpecularMaterial.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanSpecular : MonoBehaviour {
	public Transform UIRoot;
	private GestureManager mGestureManager;
	public float scale;
	public Material SpecularMaterial;
	public Shader Specular;
	public Shader NonSpecular;
	[SerializeField]
	List<UIPanel> mPanels;

	// Use this for initialization
	void Start () 
	{
		mGestureManager = SingletonMonoBehavior<GestureManager>.Instance;
	}
	
	// Update is called once per frame
	void Update () 
	{
		Vector3 pos = mGestureManager.RestingPosition;
		// A resting y of 0.3 becomes 0.8 times scale; z is then forced to 0.5 regardless of scale.
		pos.y+=0.5f;
		pos *= scale;
        pos.z = 0.5f;
		foreach(UIPanel panel in mPanels)
		{
			foreach (UIDrawCall drawCall in panel.drawCalls)
			{
				if (drawCall.baseMaterial == SpecularMaterial)
				{
					drawCall.dynamicMaterial.SetVector("_Eye", pos);
				}
			}
		}
	}
}
