/*
 * Base for components that parse text tables: Initialize counts down Dependencies as each one
 * raises DataLoaded, then calls the subclass's Load.
 */
using UnityEngine;
using System.Collections.Generic;
public abstract class DataManager : MonoBehaviour {
	public List<DataManager> Dependencies; 
	
	private bool mLoaded;
	private int mDependencyCount;
		
	public delegate void DataLoadedHandler();
	public event DataLoadedHandler DataLoaded;
	
	protected abstract void Load();
	
	protected readonly char[] Separator = { ' ', '\t' };
	
	protected void Initialize() {
		if(Dependencies != null && Dependencies.Count > 0) {
			// Example: with two dependencies and one already loaded, the count drops to 1 here;
			// the other's DataLoaded event takes it to 0 and runs Load.
			mDependencyCount = Dependencies.Count;
			foreach(DataManager dependency in Dependencies) {
				if(dependency.mLoaded) {
					OnDependedDataLoaded();
				} else {
				    dependency.DataLoaded += OnDependedDataLoaded;
				}
			}
		} else {
			Load();
		}
	}

	private void OnDependedDataLoaded() {
		mDependencyCount--;
		if(mDependencyCount <= 0) {
			Load();
		}
	}

	protected void RaiseLoaded() {
		if (DataLoaded != null) {
			DataLoaded();
		}
		mLoaded = true;
	}
}
