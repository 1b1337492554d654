/*
 * Redirects the attached camera into a screen-sized render texture and spawns a second camera
 * object whose GamePostProcess draws that texture back out. Update swings the lighting vector's x
 * between 1.3 and 1.0, blending over Transition seconds at the start of each phase.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class GamePostProcessSetup : MonoBehaviour
{
	public Shader PostProcessShader;

	private GamePostProcess mPostProcess;

	private RenderTexture mRenderTexture;

	public float Transition = 0.5f;
	
	public float LightDuration = 3f;
	
	public float ShadeDuration = 3f;
	
	private float mTimer;
	
	private Vector4 mLighting = Vector4.zero;
	
	private bool mShaded = true;

	private void Start()
	{
		this.mRenderTexture = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.Default);
		base.GetComponent<Camera>().targetTexture = this.mRenderTexture;
		this.mRenderTexture.filterMode = FilterMode.Point;
		this.mRenderTexture.generateMips = false;
		GameObject postProcessObject = new GameObject("_PostProcess", new Type[]
		{
			typeof(Camera),
			typeof(GamePostProcess)
		});
		this.mPostProcess = postProcessObject.GetComponent<GamePostProcess>();
		this.mPostProcess.Setup = this;
	}

	private void Update()
	{
		this.mTimer += Time.deltaTime;
		// With Transition 0.5 and mTimer 0.25, progress is 0.5, so a shaded phase gives x =
		// 1.3*0.5 + 1*0.5 = 1.15; after the blend x rests at 1.0 shaded and 1.3 lit.
		float progress = 1f;
		if (this.mTimer < this.Transition)
		{
			progress = this.mTimer / this.Transition;
		}
		if (this.mShaded)
		{
			this.mLighting.x = 1.3f * (1f - progress) + 1f * progress;
		}
		else
		{
			this.mLighting.x = 1f * (1f - progress) + 1.3f * progress;
		}
		// Phase lengths count from the phase start, blend included; when one runs out the timer
		// resets and the phase flips.
		if (this.mShaded && this.mTimer > this.ShadeDuration)
		{
			this.mTimer = 0f;
			this.mShaded = false;
		}
		else if (!this.mShaded && this.mTimer > this.LightDuration)
		{
			this.mTimer = 0f;
			this.mShaded = true;
		}
	}

	private void OnDestroy()
	{
		if (this.mRenderTexture != null)
		{
			// Release frees the texture's GPU memory before the object itself is destroyed.
			this.mRenderTexture.Release();
			Destroy(this.mRenderTexture);
		}
	}

	public Vector4 Lighting
	{
		get
		{
			return this.mLighting;
		}
	}

	public RenderTexture CameraTexture
	{
		get
		{
			return this.mRenderTexture;
		}
	}
}
