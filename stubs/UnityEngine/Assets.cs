// Stand-in for the Unity engine's TextAsset, AssetBundle, AssetBundleRequest and WWW. A bundle is the
// stand-in's own plain format: the file <Name>.unity3d holds the text of its one TextAsset.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private string mText = "";

        public TextAsset()
        {
        }

        // Stand-in only.
        public TextAsset(string text)
        {
            mText = text ?? "";
        }

        public string text { get { return mText; } }
    }

    public class AssetBundleRequest
    {
        private Object mAsset;

        public AssetBundleRequest(Object asset)
        {
            mAsset = asset;
        }

        public Object asset { get { return mAsset; } }
        public bool isDone { get { return true; } }
    }

    public class AssetBundle : Object
    {
        private string mText;

        // Stand-in only: a bundle holding this text.
        public AssetBundle(string text)
        {
            mText = text ?? "";
        }

        // A TextAsset with the bundle's text, or a blank placeholder GameObject (art) named after the asset
        // (built by the prefab builder registered under that name, for art carrying game components).
        public Object Load(string name, Type type)
        {
            if (mText == null)
            {
                return null;
            }
            if (type == typeof(TextAsset))
            {
                TextAsset asset = new TextAsset(mText);
                asset.name = name;
                return asset;
            }
            if (type == typeof(GameObject))
            {
                // An asset like a prefab: not part of the scene until instantiated.
                Engine.sAssetDepth++;
                try
                {
                    return Engine.sPrefabs.ContainsKey(name) ? Engine.sPrefabs[name]() : new GameObject(name);
                }
                finally
                {
                    Engine.sAssetDepth--;
                }
            }
            return null;
        }

        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            return new AssetBundleRequest(Load(name, type));
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            mText = null;
        }
    }

    // file:// reads the file at once; http:// and https:// fetch in the background (isDone turns true
    // when the answer is in). error is null on success.
    public class WWW : IDisposable
    {
        private static readonly HttpClient sClient = new HttpClient();

        private volatile bool mDone;
        private byte[] mBytes = new byte[0];
        private string mError;
        private AssetBundle mBundle;

        public WWW(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                ReadFile(url.Substring("file://".Length));
            }
            else
            {
                Fetch(url);
            }
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        public bool isDone { get { return mDone; } }
        public string error { get { return mDone ? mError : null; } }
        public byte[] bytes { get { return mDone ? mBytes : new byte[0]; } }

        public AssetBundle assetBundle
        {
            get
            {
                if (mBundle == null && mDone && mError == null)
                {
                    mBundle = new AssetBundle(Encoding.UTF8.GetString(mBytes));
                }
                return mBundle;
            }
        }

        public void Dispose()
        {
        }

        private void ReadFile(string path)
        {
            // "file:///C:/x" on Windows; "file:////tmp/x" when the game prefixes an absolute Unix path.
            while (path.StartsWith("//"))
            {
                path = path.Substring(1);
            }
            if (path.Length > 2 && path[0] == '/' && path[2] == ':')
            {
                path = path.Substring(1);
            }
            try
            {
                mBytes = File.ReadAllBytes(Uri.UnescapeDataString(path));
            }
            catch (Exception e)
            {
                mError = e.Message;
            }
            mDone = true;
        }

        private async void Fetch(string url)
        {
            try
            {
                using (HttpResponseMessage response = await sClient.GetAsync(url).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        mBytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        mError = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                mError = e.Message;
            }
            mDone = true;
        }
    }
}
