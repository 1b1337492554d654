using UnityEngine;

/// <summary>
/// Shared state that persists between levels.
/// </summary>
public class Blackboard : SingletonMonoBehavior<Blackboard> {
	// received from lobby server for relaunch to forward server
	public string ForwardServerIP;
	public int ForwardServerPort;
	
	// account information
	public uint AccountID;
	
	// for class level loader usage
	public string NextLevel;
	public string LastLevel;
}
