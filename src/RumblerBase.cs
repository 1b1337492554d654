/*
 * Holds the two spring constants and maps them to 0 to 1 sliders: strength spans ValueSpring 100
 * to 2160, tightness spans VelocitySpring 10 to 50.
 */
using UnityEngine;

public class RumblerBase : MonoBehaviour {
	private const float MinValueSpring = 100f;
	private const float MaxValueSpring = 100f + 2060f;
	private const float MinVelocitySpring = 10f;
	private const float MaxVelocitySpring = 10f + 40f;

	public float ValueSpring = 1080;
	public float VelocitySpring = 20;

	public float strength {
		get {
			// The default ValueSpring of 1080 gives strength (1080 - 100) / 2060, about 0.476;
			// values outside the range are not clamped.
			return (ValueSpring - MinValueSpring) / (MaxValueSpring - MinValueSpring);
		}
		set {
			ValueSpring = (MaxValueSpring - MinValueSpring)*value+MinValueSpring;
		}
	}
	public float tightness {
		get {
			return (VelocitySpring - MinVelocitySpring) / (MaxVelocitySpring - MinVelocitySpring);
		}
		set {
			VelocitySpring = (MaxVelocitySpring - MinVelocitySpring)*value+MinVelocitySpring;
		}
	}
}
