/*
 * Keeps this particle system's material render queue equal to that of the nearest ancestor
 * UIWidget's draw call, copying it only when it changes.
 */
using UnityEngine;

public class RenderQueueElevation : MonoBehaviour {
	private UIWidget relative;
	private int mRenderQueue = 0;
	private Renderer mRenderer;
	// Use this for initialization
	void Start () 
	{
		ParticleSystem p = GetComponent<ParticleSystem>();
		if (p!=null) 
		{
			mRenderer = p.renderer;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (relative==null) 
		{
			Transform parent = transform.parent;
			// The search repeats each frame until an ancestor with a UIWidget is found, and the
			// cached widget is then reused.
			while (relative==null && parent!=null) 
			{
				relative = parent.GetComponent<UIWidget>();
				if (relative == null) parent = parent.parent;
			}
		}

		if (relative!=null && relative.drawCall != null) 
		{
			int new_render_queue = relative.drawCall.dynamicMaterial.renderQueue;
			if (mRenderQueue != new_render_queue) 
			{
				mRenderQueue = new_render_queue;
				mRenderer.sharedMaterial.renderQueue = mRenderQueue;
			}
		}
	}
}
