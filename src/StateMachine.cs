/*
 * Runs iterator-based states one step per Update: PushState queues an IEnumerable, Update starts
 * the next queued state only when nothing is executing, and a state that yields another
 * IEnumerable runs it as a nested sub-state before continuing. Yielding InnerState.Pause stops
 * stepping until Resume, whose arguments queue up for PopUserData.
 */
using System.Collections;
using System.Collections.Generic;

public class StateMachine 
{
    public enum InnerState
    {
        OnEnter,
        OnUpdate,
        OnPolling,
        OnExit,
        Pause,
    }

    private bool mPaused;
    private Stack<IEnumerator> mExecutingStates = new Stack<IEnumerator>();
	private Queue<IEnumerable> mStateQueue = new Queue<IEnumerable>();
    private Queue<object> mUserData = new Queue<object>();
    

    public void PushState(IEnumerable state)
    {
        mStateQueue.Enqueue(state);
    }

    public void Clear()
    {
        mExecutingStates.Clear();
        mStateQueue.Clear();
        mUserData.Clear();
    }

    /// <summary>
    /// Each call does one thing: advances the top iterator, pops a finished one, or starts a queued
    /// state, so a state starts on one call and takes its first step on the next.
    /// </summary>
    public void Update()
    {
        if(!mPaused)
        {
            IEnumerator state = null;
            if (mExecutingStates.Count > 0) 
            {
                state = mExecutingStates.Peek();
            } 
            if(state != null)
            {
                if(state.MoveNext())
                {
                    object yielded = state.Current;
                    if( yielded is InnerState && (InnerState)(yielded) == InnerState.Pause) Pause();
                    // The nested enumerator runs on top of the stack; its parent resumes only
                    // after the child finishes and is popped, one Update later.
                    if( yielded is IEnumerable )
                        mExecutingStates.Push((yielded as IEnumerable).GetEnumerator());
                }
                else
                {
                    mExecutingStates.Pop();
                }
            }			
            else if(mStateQueue.Count > 0)
            {
                mExecutingStates.Push(mStateQueue.Dequeue().GetEnumerator());
            }
        }
    }

    public void Pause()
    {
        mPaused = true;
    }

    public void Resume(params object[] userData)
    {
        mPaused = false;
        for(int i = 0 ; i < userData.Length; ++i)
        {
            mUserData.Enqueue(userData[i]);
        }
    }
    
    public object PopUserData()
    {
        if (mUserData.Count == 0) return null;
        return mUserData.Dequeue();
    }

    public bool Idle()
    {
        return mExecutingStates.Count == 0 && mStateQueue.Count == 0;
    }

    public bool Busy()
    {
        return mExecutingStates.Count != 0 || mStateQueue.Count != 0;
    }

}
