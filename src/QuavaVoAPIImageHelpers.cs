/*
 * Builds URLs for server-side image variants by inserting an option segment between the base name
 * and the extension of a URL. Each helper fills a NameValueCollection with the key r for the scale
 * size, c for the crop box and f for the output format, with sizes joined by x. FormatURL then
 * joins the key and value pairs with "-" in insertion order. For example, ScaledImage("img/a.png",
 * 100, 50) yields img/a._r100x50x_.png.
 */
using System.IO;
using System.Text;
using System.Collections.Specialized;

public static class QuavaVoAPIImageHelpers
{
    /// <summary>
    /// MATCH, also named Source, keeps the source format, so the helpers add no f argument for it;
    /// other members are sent by their ToString name, such as JPG.
    /// </summary>
    public enum ImageFormat
    {
        MATCH,
        Source = MATCH,
        JPG,
        GIF,
        PNG,
        BMP,
        DXT1,
        DXT5,
        PVRTC4,
        PVRTCA4,
        ETC1
    }
    
    public static string TranscodedImage(string imageUrl, ImageFormat format, int quality)
    {
        NameValueCollection args = new NameValueCollection();

        if (format != ImageFormat.MATCH)
            args.Add("f", format.ToString());

        return FormatURL(imageUrl, args);
    }

    public static string TranscodedImage(string imageUrl, ImageFormat format)
    {
        return TranscodedImage(imageUrl, format, 0);
    }

    public static string ScaledImage(string imageUrl, int width, int height, int cropWidth, int cropHeight, bool constrainProportions, ImageFormat format, int quality)
    {
        NameValueCollection args = new NameValueCollection();
        // For the resize value, width 100 alone gives 100x and height 50 alone gives x50. Both
        // give 100x50, and constrainProportions adds a trailing x only when both are set, giving
        // 100x50x.
        if(width > 0 || height > 0)
        {
            StringBuilder sbW = new StringBuilder();
            if (width > 0)
                sbW.Append(width);
            sbW.Append("x");
            if (height > 0)
                sbW.Append(height);
            if (width > 0 && height > 0 && constrainProportions)
                sbW.Append("x");

            args.Add("r", sbW.ToString());
        }
        // The crop value follows the same pattern without a trailing x; when both crop sizes are
        // 0, no c argument is added.
        if(cropWidth > 0 || cropHeight > 0)
        {
            StringBuilder sbC = new StringBuilder();
            if (cropWidth > 0)
                sbC.Append(cropWidth);
            sbC.Append("x");
            if (cropHeight > 0)
                sbC.Append(cropHeight);

            args.Add("c", sbC.ToString());
        }

        if (format != ImageFormat.MATCH)
            args.Add("f", format.ToString());

        return FormatURL(imageUrl, args);
    }

    /// <summary>
    /// Short overloads pass zeros and MATCH, and those zeros drop out of the resize and crop values
    /// above.
    /// </summary>
    public static string ScaledImage(string imageUrl, int width)
    {
        return ScaledImage(imageUrl, width, 0, 0, 0, true, ImageFormat.MATCH, 0);
    }

    public static string ScaledImage(string imageUrl, int width, bool constrainProportions)
    {
        return ScaledImage(imageUrl, width, 0, 0, 0, constrainProportions, ImageFormat.MATCH, 0);
    }

    public static string ScaledImage(string imageUrl, int width, bool constrainProportions, ImageFormat format)
    {
        return ScaledImage(imageUrl, width, 0, 0, 0, constrainProportions, format, 0);
    }

    public static string ScaledImage(string imageUrl, int width, bool constrainProportions, ImageFormat format, int quality)
    {
        return ScaledImage(imageUrl, width, 0, 0, 0, constrainProportions, format, quality);
    }

    public static string ScaledImage(string imageUrl, int width, int height)
    {
        return ScaledImage(imageUrl, width, height, 0, 0, true, ImageFormat.MATCH, 0);
    }

    public static string ScaledImage(string imageUrl, int width, int height, bool constrainProportions)
    {
        return ScaledImage(imageUrl, width, height, 0, 0, constrainProportions, ImageFormat.MATCH, 0);
    }

    public static string ScaledImage(string imageUrl, int width, int height, bool constrainProportions, ImageFormat format)
    {
        return ScaledImage(imageUrl, width, height, 0, 0, constrainProportions, format, 0);
    }

    public static string CroppedImage(string imageUrl, int width, int height, int x, int y, int maxWidth, int maxHeight, ImageFormat format, int quality)
    {
        NameValueCollection args = new NameValueCollection();

        // Unlike ScaledImage, the c argument is always added here, so a width and height of 0
        // still give the value x.
        StringBuilder sbC = new StringBuilder();
        if (width > 0)
            sbC.Append(width);
        sbC.Append("x");
        if (height > 0)
            sbC.Append(height);
        // The offset is appended only if x or y is positive: width 100 and height 50 with x 10 and
        // y 0 give 100x50x10x.
        if(x > 0 || y > 0)
        {
            sbC.Append("x");
            if (x > 0)
                sbC.Append(x);
            sbC.Append("x");
            if (y > 0)
                sbC.Append(y);
        }
        args.Add("c", sbC.ToString());

        if(maxWidth > 0 || maxHeight > 0)
        {
            sbC = new StringBuilder();
            if (maxWidth > 0)
                sbC.Append(maxWidth);
            sbC.Append("x");
            if (maxHeight > 0)
                sbC.Append(maxHeight);
            // Here the r value always ends in x when both maxima are set, since there is no
            // constrainProportions flag to turn it off.
            if (maxWidth > 0 && maxHeight > 0)
                sbC.Append("x");
            args.Add("r", sbC.ToString());
        }
        
        if (format != ImageFormat.MATCH)
            args.Add("f", format.ToString());

        return FormatURL(imageUrl, args);
    }

    public static string CroppedImage(string imageUrl, int width)
    {
        return CroppedImage(imageUrl, width, 0, 0, 0, 0, 0, ImageFormat.MATCH, 0);
    }

    public static string CroppedImage(string imageUrl, int width, int height)
    {
        return CroppedImage(imageUrl, width, height, 0, 0, 0, 0, ImageFormat.MATCH, 0);
    }

    public static string CroppedImage(string imageUrl, int width, int height, ImageFormat format)
    {
        return CroppedImage(imageUrl, width, height, 0, 0, 0, 0, format, 0);
    }

    public static string CroppedImage(string imageUrl, int width, int height, ImageFormat format, int quality)
    {
        return CroppedImage(imageUrl, width, height, 0, 0, 0, 0, format, quality);
    }

    public static string FormatURL(string url, NameValueCollection args)
    {
        // With no arguments the URL is returned untouched, so in that case it need not contain a
        // dot.
        if (args.Count == 0)
            return url;

        // The last "." marks the extension; a URL with none makes LastIndexOf return -1, and
        // Substring then throws ArgumentOutOfRangeException.
        string baseUrl = url.Substring(0, url.LastIndexOf('.'));

        StringBuilder sb = new StringBuilder();
        foreach (string key in args.Keys)
        {
            sb.Append("-");
            sb.Append(key);
            sb.Append(args[key]);
        }

        // Drops the leading "-". args holds at least one entry here, so the builder is not
        // empty.
        sb.Remove(0, 1);

        // Path.GetExtension includes the dot, so img/a.png with r100x becomes img/a._r100x_.png.
        return string.Format("{0}._{1}_{2}", baseUrl, sb, Path.GetExtension(url));
    }
}
