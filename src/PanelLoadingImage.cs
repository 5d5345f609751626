/*
 * Fills a loading screen with a random image and a random tip drawn from news items. Start waits
 * for localization, then LoadData asks a listener for the categories that match the assigned
 * fields and passes OnDataLoaded as the callback. OnDataLoaded splits the returned items by
 * category and picks one of each at random.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static QuavaVoAPIModels;

public class PanelLoadingImage : MonoBehaviour 
{
	public WebUIImage m_LoadingImage;
	public SpriteText m_LoadingTipText;

    /// <summary>
    /// Yields one frame at a time, so no request is sent until LocalizationManager.IsReady turns
    /// true.
    /// </summary>
    IEnumerator Start()
    {
        while (!LocalizationManager.IsReady)
            yield return null;
        LoadData();
    }

    private void LoadData()
    {
        List<string> categories = new List<string>();

        if (null != m_LoadingImage)
            categories.Add("loading_images");

        if (null != m_LoadingTipText)
            categories.Add("loading_tips");

        // Nothing is requested when neither field is set; with only the tip text set, categoryStr
        // is "loading_tips".
        if (categories.Count > 0)
        {
            string categoryStr = string.Join(",", categories.ToArray());
            int? pageNumber = null;
            int? numberOfItemsPerPage = null;
            int maxAge = 60 * 60 * 24 * 7;
            QuavaVoAPIModels.ResponseDelegate myCallback = new QuavaVoAPIModels.ResponseDelegate(OnDataLoaded);

            Messenger<string, int?, int?, int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:GetNewsByCategory", ref categoryStr, ref pageNumber, ref numberOfItemsPerPage, ref maxAge, ref myCallback);
        }
    }

    private void OnDataLoaded(object response)
    {
        NewsList returnedData = response as NewsList;
        if (null == returnedData || !returnedData.success)
        {
            return;
        }

        if (returnedData.NewsItems.Count > 0)
        {
            List<NewsItem> images = new List<NewsItem>();
            List<NewsItem> texts = new List<NewsItem>();

            for (int i = 0, iend = returnedData.NewsItems.Count; i < iend; ++i)
            {
                // Any item whose category is not exactly "loading_images" is counted as a tip.
                if (returnedData.NewsItems[i].Category == "loading_images")
                {
                    images.Add(returnedData.NewsItems[i]);
                }
                else
                {
                    texts.Add(returnedData.NewsItems[i]);
                }
            }
            
            if (null != m_LoadingImage && images.Count > 0)
                m_LoadingImage.LoadImage(images[UnityEngine.Random.Range(0, images.Count)].Image);

            if (null != m_LoadingTipText && texts.Count > 0)
                m_LoadingTipText.Text = texts[UnityEngine.Random.Range(0, texts.Count)].Body;
        }
    }
}
