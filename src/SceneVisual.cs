/*
 * Scrolls background layers each frame. Each texture's UV offset advances by its speed times the
 * scaled delta time, and the texture's children move left in step, wrapping around a fixed span.
 * It also re-pivots every registered PanRotation that uses a relative pivot to the camera
 * position.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MovementInfo
{	
	public UITexture mTexture;
	public float mSpeed;
}

public class SceneVisual : MonoBehaviour 
{
	public List<MovementInfo> mLayerList = new List<MovementInfo>();
	
	public float mTimeScale = 1f;
	
	
	public static List<PanRotation> Panners = new List<PanRotation>();
	
	
	void Update () 
	{
		foreach(PanRotation Panner in Panners)
		{
			if(Panner.RelativePivot)
			{
				Panner.SetPivot(GameCamera.Position());
			}
		}
		
		
		foreach(MovementInfo Layer in mLayerList)
		{
			if(Layer.mTexture != null && Layer.mSpeed != 0f)
			{
				Rect uvRect = Layer.mTexture.uvRect;
				uvRect.x += Time.deltaTime * mTimeScale * Layer.mSpeed;
		
				// Wrapping keeps the offset below one for positive speeds, for example 1.03
				// becomes 0.03.
				if(uvRect.x > 1f)
					uvRect.x -= 1f;
				
				Layer.mTexture.uvRect = uvRect;
				
				for(int i=0;i<Layer.mTexture.transform.childCount;i++)
				{
					float ScaleX = Layer.mTexture.transform.localScale.x;
					float TexWidth = Layer.mTexture.width;
					
					Transform CTransform = Layer.mTexture.transform.GetChild(i);
					
					
					Vector3 localPosition = CTransform.localPosition;
					
					// Converts the UV shift into local units: the UV change times the texture
					// width in pixels, divided by the x scale.
					localPosition.x -= Time.deltaTime * mTimeScale * Layer.mSpeed * TexWidth / ScaleX;
				
					// A child that passes -2710/scale jumps forward by 5420/scale, twice that
					// distance.
					if(localPosition.x < -2710f / ScaleX)
					{
						localPosition.x += 5420f / ScaleX; 
					}
				
					CTransform.localPosition = localPosition;
				}
			}
		}
	}
	
	public void SetTimeScale(float scale)
	{
		mTimeScale = scale;
	}
}
