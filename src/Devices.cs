/*
 * Keeps a static table mapping device values to fixed screen sizes; one method looks a size up by
 * device, the other finds the device nearest to a given size.
 */
using System.Collections.Generic;
using UnityEngine;

public class Devices
{
    /// <summary>
    /// List of devices supported resolutions
    /// iPad = 1024x768
    /// iPhone3GS = 480x320
    /// iPhone4 = 960x640
    /// iPhone5 = 1136x640
    /// KindleFire = 1024x600
    /// 
    ///  HD = 1280x720
    ///  Full HD = 1920x1080
    ///  2K HD = 2048x1080
    ///  4K UHD = 3840x2160
    ///  
    /// </summary>
    public enum Device
    {
        iPhone3,
        iPhone4,
        iPhone5,
        iPad2,
        iPad3,
        KindleFire,
        HD720,
        HD1080,
        HD2K,
        HD4k
    }

    static Dictionary<Device, Resolution> Resolutions = new Dictionary<Device, Resolution>
    {
        {Device.iPhone3, new Resolution { width = 480, height = 320} },
        {Device.iPhone4, new Resolution { width = 960, height = 640} },
        {Device.iPhone5, new Resolution { width = 1136, height = 640} },
        {Device.iPad2, new Resolution {width= 1024, height=768} },
        {Device.iPad3, new Resolution {width= 2048, height=1536} },
        {Device.KindleFire, new Resolution {width= 1024, height=600} },
        {Device.HD720, new Resolution {width= 1280, height=720} },
        {Device.HD1080, new Resolution {width= 1920, height=1080} },
        {Device.HD2K, new Resolution {width= 2048, height=1080} },
        {Device.HD4k, new Resolution {width= 3840, height=2160} }
    };

    public static Resolution GetResolution(Device device)
    {
        // Every enum value has an entry, so the exception only fires for an integer cast to Device
        // outside the enum.
        if (Resolutions.ContainsKey(device))
        {
            return Resolutions[device];
        }
        else
            throw new System.Exception("Device resolution not found");
    }

    public static Device GetClosestDevice(Resolution resolution)
    {
        int delta = -1;
        int heightDelta = -1;
        // HD2K is overwritten on the first iteration, because delta starts at -1 and the table has
        // entries.
        Device device = Device.HD2K;

        foreach (var item in Resolutions)
        {
            // Only width and height are compared; other Resolution fields are ignored.
            if (item.Value.width == resolution.width && item.Value.height == resolution.height)
                return item.Key;

            int deltaWidth = Mathf.Abs(item.Value.width - resolution.width);
            int deltaHeight = Mathf.Abs(item.Value.height - resolution.height);

            // A candidate replaces the current choice only when it is no worse in both width and
            // height, so the result can depend on enumeration order: for 1000x700, neither iPhone4
            // (deltas 40, 60) nor iPad2 (24, 68) displaces the other.
            if (delta == -1 || (deltaWidth <= delta && deltaHeight <= heightDelta))
            {
                delta = deltaWidth;
                heightDelta = deltaHeight;
                device = item.Key;
            }
        }
        return device;
    }
}
