/*
 * Handles one HTTP request at a time: Request starts it and repeated Update calls poll it. When it
 * finishes, exactly one of OnError or OnResponse runs, the latter with the body decoded as UTF-8.
 */
using System.Text;
using UnityEngine;

public class HttpPeer
{
  protected WWW mRequest;

  public void Request(string url)
  {
    // Starting a new request drops any unfinished one.
    if (mRequest != null) mRequest.Dispose();
    mRequest = new WWW(url);
  }

  public void Update()
  {
    if (mRequest == null) return;
    if (!mRequest.isDone) return;
    
    if (!string.IsNullOrEmpty(mRequest.error))
    {
      OnError(mRequest.error);
      mRequest.Dispose();
      mRequest = null;
      return;
    }
    
    string data = Encoding.UTF8.GetString(mRequest.bytes);
    OnResponse(data);
    mRequest.Dispose();
    mRequest = null;
  }

  protected virtual void OnError(string error)
  {
  }

  protected virtual void OnResponse(string data)
  {
  }
}
