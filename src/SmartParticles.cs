/*
 * Draws a pool of particles as one quad mesh in one of two modes, chosen through static calls on
 * the single live instance. DoFountain streams particles rightward across a widget's frame, fading
 * them near its right edge; DoTrace scatters all particles around a touch point and then steers
 * each toward the gesture's current position until release. Each visible frame, Enumerate advances
 * launched particles and relaunches dead ones while Emitting is set, then UpdateGeometry rewrites
 * four vertices per particle. SetEmitting(true) shows the renderer, and Enumerate hides it once no
 * live launched particle remains and emission is off.
 */
using UnityEngine;

[RequireComponent (typeof (MeshFilter))]
[RequireComponent (typeof (MeshRenderer))]
public class SmartParticles : MonoBehaviour {
	/// <summary>
	/// Shared by the static DoTrace and the release handler; while it is null, AdvanceTrace leaves
	/// trace particles where they are.
	/// </summary>
	private static Gesture mTracingGesture;
	
	public enum Phase
	{
		FadeIn,
		Drag,
		FadeOut
	}

	public enum Type
	{
		Fountain,
		Trace
	}
	
	public int NumParticles;
	public Vector2 ParticleSize;
	public float InitialSpeed;
	public Vector2 Lifetime;
	public Color32 Color;
	public bool Emitting;
	public UIWidget HighlightingWidget;
	public float DroppingRadius = 10;
	
	private MeshFilter mFilter;
	private MeshRenderer mRenderer;
	private Particle[] mParticles;
	private Vector3[] mVertices;
	private Vector2[] mUVs;
	private Color32[] mColors;
	private int[] mIndices;
	/// <summary>
	/// Frame rectangle as left, bottom, right, top, taken from the widget's drawingDimensions and
	/// offset by its local position.
	/// </summary>
	private Vector4 mFrame;
	private bool mVisible = true;
	private Type mType = Type.Trace;

	private float mRatio = 1;
	
	class Particle 
	{
		public Vector3 mPosition  = Vector3.zero;
		public Vector3 mVelocity = Vector3.zero;
		public bool mLaunched = false;
		public float mLifetime = 0;
		public float mClock = 0;
		public float mAlpha = 0;
		public float mSize = 0;
	}
	
	void Start ()
	{
		mInstance = this;
		mRatio = (float)UIRoot.list[0].manualHeight/Screen.height;
		// Converts screen pixels to units where the screen width spans 2048; a 1024-pixel-wide
		// screen gives a ratio of 2.
		mRatio = 2048.0f / Screen.width;
		mFilter = GetComponent<MeshFilter>();
		mRenderer = GetComponent<MeshRenderer>();
		mRenderer.enabled = false;
		// A high queue makes this material draw after lower queues; the value is set on the shared
		// material.
		mRenderer.sharedMaterial.renderQueue = 9999;
		mParticles = new Particle [NumParticles];
		for (int i=0; i<NumParticles; ++i)
		{
			mParticles[i] = new Particle();
		}
		
		InitializeGeometry();
	}
	
	void OnDestroy()
	{
		mInstance = null;
	}
	
	void Update ()
	{
		if (mVisible) 
		{
			float wallTimeslice = Time.deltaTime;
			// Each step is capped at 0.03 s so one long frame cannot move particles far in a
			// single step.
			if (wallTimeslice>0.03f) wallTimeslice = 0.03f;
			
			if (HighlightingWidget!=null) 
			{
				// Refreshing the frame each frame lets fountain particles follow the widget when
				// it moves or resizes.
				UpdateFrame();
			}
			Enumerate(wallTimeslice);
			UpdateGeometry(wallTimeslice);
		}
	}
	
	
	private void InitializeGeometry()
	{
		mVertices = new Vector3[NumParticles*4];
		mUVs = new Vector2[NumParticles*4];
		mColors = new Color32[NumParticles*4];
		mIndices = new int[NumParticles*6];
		
		for (int i=0; i<NumParticles; ++i)
		{
			// Random clocks in the range 0 to Lifetime.y make unlaunched particles die, and so
			// launch, at staggered times once emission starts.
			mParticles[i].mLifetime = mParticles[i].mClock = Random.Range(0, Lifetime.y);
			mParticles[i].mAlpha = 0;
			// Each quad uses vertices 4i to 4i+3 as triangles (0,1,2) and (0,2,3); particle 2 gets
			// indices 8, 9, 10, 8, 10, 11.
			mIndices[i*6+0] = i*4+0;
			mIndices[i*6+1] = i*4+1;
			mIndices[i*6+2] = i*4+2;
			mIndices[i*6+3] = i*4+0;
			mIndices[i*6+4] = i*4+2;
			mIndices[i*6+5] = i*4+3;
			mUVs[i*4+0] = new Vector2(0, 0);
			mUVs[i*4+1] = new Vector2(0, 1);
			mUVs[i*4+2] = new Vector2(1, 1);
			mUVs[i*4+3] = new Vector2(1, 0);
		}
		
		Mesh mesh = new Mesh();
		mesh.vertices = mVertices;
		mesh.uv = mUVs;
		mesh.colors32 = mColors;
		mesh.SetIndices(mIndices, MeshTopology.Triangles, 0);
		mFilter.mesh = mesh;
	}

	
	private void UpdateFrame()
	{
        mFrame = HighlightingWidget.drawingDimensions;
		Vector3 pos = HighlightingWidget.transform.localPosition;
		mFrame.x += pos.x;
		mFrame.z += pos.x;
		mFrame.y += pos.y;
		mFrame.w += pos.y;
	}
	
	private void Enumerate(float timeslice)
	{
		int launched = 0;
		foreach (Particle particle in mParticles)
		{
			if (Dead(particle, timeslice)) 
			{
				Reset(particle);
			}
			else if (particle.mLaunched)
			{
				++launched;
				Advance(particle, timeslice);
			}
		}
		// launched counts only live launched particles, so the renderer hides once all have died
		// or been parked and emission is off.
		if (launched <= 0 && mRenderer.enabled && !Emitting)
		{
			mRenderer.enabled = false;
		}
	}
	
	/// <summary>
	/// Only unlaunched particles count down; launched ones hold float.MaxValue from their reset, so
	/// they die only when AdvanceFountain sets the clock to -1, and launched trace particles stay
	/// live.
	/// </summary>
	private bool Dead(Particle p, float timeslice)
	{
		if (!p.mLaunched)
		{
			p.mClock-=timeslice;
		}

		if (p.mClock < 0)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// With Emitting off, a dead particle is parked as unlaunched with a still negative clock, so
	/// it comes back here every frame until emission resumes.
	/// </summary>
	private void Reset(Particle p)
	{
		if (Emitting)
		{
			p.mLaunched = true;
			p.mAlpha = 1;
			switch (mType)
			{
			case Type.Fountain:
				ResetFountain(p);
				break;
			case Type.Trace:
				ResetTrace(p);
				break;
			}
		}
		else 
		{
			p.mLaunched = false;
		}
	}
	
	private void ResetFountain (Particle p)
	{
		p.mClock=p.mLifetime = float.MaxValue;
		float x = mFrame.x;
		// Fountain particles start on the frame's left edge at a random height and move right at
		// 300 to 500 units per second.
		float y = Random.Range(mFrame.y, mFrame.w);
		p.mPosition = new Vector3(x, y, 0);
		p.mVelocity = new Vector3(Random.Range(300f, 500f), 0, 0);
		p.mAlpha = 1;
		p.mSize = 1;
	}

	private void ResetTrace (Particle p)
	{
		p.mClock=p.mLifetime = float.MaxValue;
		p.mAlpha = 1;
		p.mSize = 1;
		// Trace particles start anywhere in a 2048 by 1152 area centred on the origin.
		p.mPosition = new Vector2(Random.Range(-1024f, 1024f), Random.Range(-576f, 576f));
	}

	private void Advance(Particle p, float timeslice)
	{
		switch (mType)
		{
		case Type.Fountain:
			AdvanceFountain(p, timeslice);
			break;
		case Type.Trace:
			AdvanceTrace(p, timeslice);
			break;
		}
	}

	private void AdvanceFountain (Particle p, float timeslice) 
	{
		// Alpha falls linearly within 300 units of the right edge: 150 units away gives 0.5 * 0.8
		// + 0.2 = 0.6, and the edge itself gives 0.2.
		float offset = mFrame.z - p.mPosition.x;
		if (offset < 300)
		{
			offset /= 300;
			p.mAlpha = offset * 0.8f + 0.2f;
		}
		p.mPosition+=timeslice*p.mVelocity;
		// Crossing the right edge hides the particle and marks it dead, so the next Enumerate
		// relaunches it at the left edge with a new velocity.
		if (p.mPosition.x > mFrame.z && p.mVelocity.x > 0) 
		{
			// Reverse the direction
			p.mVelocity.x = -p.mVelocity.x;
			p.mAlpha = 0;
			p.mClock = -1;
		}
	}
	private void AdvanceTrace (Particle p, float timeslice) {
		// The timeslice check keeps the division below from dividing by zero on a zero-length
		// frame.
		if (mTracingGesture!=null && timeslice > 0f){
			Vector2 finalPos = mTracingGesture.Position;
            // The gesture position is shifted by half the screen size and scaled by mRatio into
            // particle space; on a 1024 by 768 screen, (512, 384) maps to the origin.
            finalPos.x -= Screen.width * 0.5f;
            finalPos.y -= Screen.height * 0.5f;
            
			finalPos *= mRatio;
			Vector2 deltaPosition = (Vector2)(-p.mPosition);
			deltaPosition += finalPos;
			
			// The target velocity closes the remaining gap in 1/20 s; after this step the velocity
			// equals desiredVelocity, and the position moves by the average of old and new
			// velocity times timeslice.
			Vector3 desiredVelocity = (Vector3)(deltaPosition * 20);
			Vector3 deltaVelocity = (desiredVelocity - p.mVelocity) / timeslice;
			
			Vector3 acceleration = deltaVelocity*timeslice*timeslice * 0.5f;
			acceleration+=(timeslice*p.mVelocity);
			
			p.mPosition+=acceleration;
			p.mVelocity+=deltaVelocity*timeslice;
		}
	}

	/// <summary>
	/// Places every particle on a circle of DroppingRadius around the touch point, converted into
	/// particle space the same way as in AdvanceTrace.
	/// </summary>
	private void DropGesture(Vector2 position)
	{
		if (mType == Type.Trace)
		{
            position.x -= Screen.width * 0.5f;
            position.y -= Screen.height * 0.5f;

			position *= mRatio;
			foreach (Particle particle in mParticles)
			{
				float angle = Random.Range(0, 360.0f);
				particle.mPosition = position;
				particle.mPosition += new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * DroppingRadius;
			}
		}
	}

	private void ReleaseGesture()
	{
		if (mType == Type.Trace)
		{
		}
	}
	
	/// <summary>
	/// Turning emission off leaves the renderer on; Enumerate hides it later.
	/// </summary>
	public void SetEmitting(bool set)
	{
		Emitting = set;
		if (set)
		{
			GetComponent<MeshRenderer>().enabled = true;
		}
	}
	
	private void UpdateGeometry(float timeslice)
	{
		int vi = 0;
		// Each quad spans twice ParticleSize times mSize. The corner offset flips y, then x, then
		// y, and is not reset between particles, so even particles start at (+x,+y) and odd ones
		// at (-x,+y).
		Vector3 halfsize = ParticleSize;
		foreach (Particle particle in mParticles)
		{
			Color32 color = Color;
			// Alpha 0 to 1 maps to byte 0 to 255; 0.6 gives 153.
			color.a = (byte) (particle.mAlpha * 255);
			mColors[vi] = color;
			mVertices[vi++] = particle.mPosition + particle.mSize * halfsize;
			halfsize.y=-halfsize.y;
			mColors[vi] = color;
			mVertices[vi++] = particle.mPosition + particle.mSize * halfsize;
			halfsize.x=-halfsize.x;
			mColors[vi] = color;
			mVertices[vi++] = particle.mPosition + particle.mSize * halfsize;
			halfsize.y=-halfsize.y;
			mColors[vi] = color;
			mVertices[vi++] = particle.mPosition + particle.mSize * halfsize;
		}
		Mesh mesh = mFilter.mesh;
		mesh.vertices = mVertices;
		mesh.colors32 = mColors;
		mesh.SetIndices(mIndices, MeshTopology.Triangles, 0);
		mFilter.mesh = mesh;
	}

	/// <summary>
	/// Set in Start and cleared in OnDestroy; the static entry points do nothing without it, and a
	/// later instance replaces an earlier one.
	/// </summary>
	static private SmartParticles mInstance = null;
	static public void DoFountain(UIWidget frame)
	{
		if (mInstance!=null) 
		{
			mInstance.mType = Type.Fountain;
			mInstance.HighlightingWidget = frame;
			mInstance.UpdateFrame();
			mInstance.SetEmitting(true);
		}
	}
	/// <summary>
	/// Each call subscribes OnGestureReleased to the given gesture's release event and scatters all
	/// particles around its current position.
	/// </summary>
	static public void DoTrace(Gesture gesture) {
		if (mInstance!=null) 
		{

			mInstance.mType = Type.Trace;
			mInstance.SetEmitting(true);
			mTracingGesture = gesture;
			mTracingGesture.GestureRelease += OnGestureReleased;
			mInstance.DropGesture(gesture.Position);
		}
	}
	
	/// <summary>
	/// Clearing the gesture stops AdvanceTrace from steering, so trace particles stay where they
	/// are.
	/// </summary>
	static void OnGestureReleased()
	{
		mTracingGesture = null;
		mInstance.ReleaseGesture();		
	}
}
