using System;
using UnityEngine;

/// <summary>
/// This class can be added to a UIPanel with thumbnail container.  
/// It handles loading and unloading thumbnails and wiring them into the panel based on panel states.
/// This wiring must be handled elsewhere as this class does not manage the 
///   content of the thumbnail container.
/// </summary>
public class PanelThumbnailContainerHandler : PanelUtility
{
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);

		// Tell any PanelThumbnailContainers that we are displaying to
		//  populate with icons.
		BroadcastMessage("PopulateThumbnailContainer", SendMessageOptions.DontRequireReceiver);
	}

	public override void OnDismissEnd(EZTransition EZTFinished)
	{
		base.OnDismissEnd(EZTFinished);

		// With caching on, thumbnails survive a dismissal. Otherwise they are cleared and memory
		// is reclaimed.
		if (! WebUIImageManager.ShouldCache() )
		{
			// Tell any PanelThumbnailContainers that we are washing to
			//  probably destroy thumbnails and free up memory.
			BroadcastMessage("ClearThumbnailContainer", SendMessageOptions.DontRequireReceiver);

			// In 1 frame do a garbage clean
			Invoke("Cleanup", 0 );
		}
	}

	/// <summary>
	/// Run one Invoke later so the thumbnails destroyed by the clear are gone before unused assets
	/// are unloaded and the GC collects.
	/// </summary>
	private void Cleanup()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
		GC.WaitForPendingFinalizers();
	}	
}
