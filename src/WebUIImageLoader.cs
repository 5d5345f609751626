/*
 * Loads textures by URL in coroutines and reports each result to a callback. Steam URLs are turned
 * into the avatar texture for the given ID. Other URLs come from a static in-memory cache, from a
 * persistent local file named after the URL's MD5, or from a WWW download that is then saved
 * locally. A null cache entry marks a load in progress, so concurrent requests for the same URL
 * wait for it, and decoding is throttled per frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class WebUIImageLoader : MonoBehaviour
{
	public delegate void TextureLoadedDelegate(Texture2D tex, bool wasCached, string url);
	public bool m_CacheLocally = true;
	protected int m_MaxImagesToLoadPerFrame = 1;
	/// <summary>
	/// Reset each Update and raised for each decoded texture; new loads wait while it has reached
	/// the limit, which with the default of 1 allows about one decode per frame.
	/// </summary>
	protected int m_ImagesLoadedThisFrame;
	
	void Update()
	{
		m_ImagesLoadedThisFrame = 0;
	}
	
	public void LoadImage(string url, TextureLoadedDelegate callback, bool cache = true)
	{
		StartCoroutine(_loadImage(url, callback, cache));
	}
	
	IEnumerator _loadImage(string url, TextureLoadedDelegate callback, bool cache)
	{
		// Turning global caching off overrides the caller's cache flag.
		if (!WebUIImageManager.ShouldCache())
			cache = false;
		
		Texture2D texture = null;
		bool wasCached = false;
		if (url.StartsWith("steam:"))
		{
			string[] urlParts = url.Split(new char[] { ':' });
			ManagedSteam.SteamTypes.SteamID steamID;
			if (urlParts.Length > 1 && Steamworks.Utils.TryParseSteamID(urlParts[1], out steamID))
				texture = Steamworks.Utils.GetTextureFromSteamID(steamID, SteamworksAPI.Utils.ImageSize.MEDIUM);
		}
		else if (s_TextureCache.ContainsKey(url))
		{
			wasCached = true;
			
			// A null entry means another coroutine is loading this URL. Polling every 0.2 s ends
			// when the entry is filled or removed after a failure, and any wait reports the result
			// as not cached.
			if (null == s_TextureCache[url])
			{
				++LoadingCount;
				while (s_TextureCache.ContainsKey(url) && null == s_TextureCache[url])
				{
					yield return new WaitForSeconds(0.2f);
					wasCached = false;
				}
				--LoadingCount;
			}
			
			if (s_TextureCache.ContainsKey(url))
				texture = s_TextureCache[url];
		}
		else
		{
			// The local file name is the MD5 of the URL plus the URL's extension.
			string localPath = Utilities.Md5Sum(url) + System.IO.Path.GetExtension(url);
			
			if (cache)
				s_TextureCache.Add(url, null);
			++LoadingCount;
			
			while (m_MaxImagesToLoadPerFrame > 0 && m_ImagesLoadedThisFrame >= m_MaxImagesToLoadPerFrame)
				yield return null;
			
			// make sure it's cached locally
			if (m_CacheLocally && Utilities.IsPersistent(localPath, "images"))
			{
				byte[] image = null;
				if (Utilities.TryLoadPersistent(localPath, out image, "images"))
				{
					texture = LoadImageIntoTexture(image);
					if (cache)
						s_TextureCache[url] = texture;
				}
				else
				{
					// Failed loads remove the placeholder so waiters stop and a later request
					// retries.
					if (cache)
						s_TextureCache.Remove(url);
					Debug.LogWarning("_loadApiImage from local failed(" + url + ")");
				}
			}
			else
			{
				using (WWW download = new WWW(url))
				{
					download.threadPriority = UnityEngine.ThreadPriority.Low;
					yield return download;
					
					if (null == download.error)
					{
						texture = LoadImageIntoTexture(download.bytes);
						
						if (cache)
							s_TextureCache[url] = texture;
						
						if (m_CacheLocally)
							Utilities.SavePersistent(localPath, download.bytes, "images");
					}
					else
					{
						if (cache)
							s_TextureCache.Remove(url);
						Debug.LogWarning("_loadApiImage failed(" + url + "):" + download.error);
					}
				}
			}
			
			--LoadingCount;
		}
		
		// Receives a null texture on any failure, including an unparsable Steam ID.
		if (null != callback)
			callback(texture, wasCached, url);
	}
	
	private static Dictionary<string, Texture2D> s_TextureCache = new Dictionary<string, Texture2D>();
	
	Texture2D LoadImageIntoTexture(byte[] bytes)
	{
		ENDGames.Graphics.TextureImage textureFactory = ENDGames.Graphics.TextureImageFactory.LoadTexture(bytes);
		++m_ImagesLoadedThisFrame;
		
		return textureFactory.GetTexture2D();
	}
	
	/// <summary>
	/// Number of loads in progress or waiting, shared by all loaders.
	/// </summary>
	public static int LoadingCount = 0;
}
