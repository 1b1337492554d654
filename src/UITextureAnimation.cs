/*
 * Plays a flip-book animation on a UITexture by moving its UV rect vertically to one frame of a
 * vertically stacked sheet. Update gathers elapsed time and advances at most one frame per call,
 * and PlayFoward/PlayReverse restart a Clamp animation from either end.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Add this script to a Texture to create a flip-book style animation.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(UITexture))]
public class UITextureAnimation : MonoBehaviour
{
    public int frameCount;
    public int mFPS;
    public Style mStyle;
    public List<int> mIndexList;
    UITexture mTexture;
    float mDelta;
    int mIndex;
    int step;
    bool foward=true;
    void Start()
    {
        mTexture=GetComponent<UITexture>();
    }
    void Update()
    {
        // Clamp stops once the current direction reaches its end frame.
        if(mStyle==Style.Clamp){
            if(foward){
                if(mIndex>=frameCount-1) return;
            }else{
                if(mIndex<=0) return;
            }
        }

        mDelta+=Time.deltaTime;
        float rate=1/(float)mFPS;

        if(rate<mDelta){
            // Only one interval is removed, so a long hitch still advances a single frame.
            mDelta=(rate>0f)?mDelta-rate:0f;
            if(mIndexList.Count!=0){
                // Step is incremented before the lookup, so the first listed index shown is
                // mIndexList[1]. A non-empty list overrides Style.
                step++;
                if(step>=mIndexList.Count)  step=0;
                mIndex = mIndexList[step];
            }else{
                if(mStyle==Style.Loop){
                    ++mIndex;
                    if(mIndex>=frameCount)  mIndex=0;
                }else{
                    // This covers PingPong and Clamp. With frameCount 4 the order is
                    // 0,1,2,3,3,2,1,0,1: the last frame repeats, but the first does not.
                    if(foward){
                        ++mIndex;
                        if(mIndex>=frameCount){
                            mIndex=frameCount-1;
                            foward=false;
                        }
                    }else{
                        --mIndex;
                        if(mIndex<0){
                            mIndex=1;
                            foward=true;
                        }
                    }
                }
            }
            Rect uv=mTexture.uvRect;
            // Only y moves, e.g. index 3 of 4 gives 0.75.
            uv.y = 1f/frameCount*mIndex;
            mTexture.uvRect=uv;
        }
    }

    public void PlayFoward()
    {
        if(mStyle!=Style.Clamp) return;

        foward=true;
        mIndex=0;
        mDelta=0;

        // This may run before Start has cached the component.
        if(mTexture==null)
            mTexture=GetComponent<UITexture>();

        Rect uv=mTexture.uvRect;
        uv.y = 1f/frameCount*mIndex;
        mTexture.uvRect=uv;
    }

    public void PlayReverse()
    {
        if(mStyle!=Style.Clamp) return;

        foward=false;
        mIndex=frameCount-1;
        mDelta=0;

        if(mTexture==null)
            mTexture=GetComponent<UITexture>();

        Rect uv=mTexture.uvRect;
        uv.y = 1f/frameCount*mIndex;
        mTexture.uvRect=uv;
    }
    public enum Style{
        Loop,PingPong,Clamp
    }
}
