// Stand-in for CLZF2 (the LZF compression script): compresses with the framework's Deflate instead of LZF;
// both ends of the game run this code, so any matching pair works.
using System.IO;
using System.IO.Compression;

public static class CLZF2
{
	public static byte[] Compress(byte[] inputBytes)
	{
		using (MemoryStream output = new MemoryStream())
		{
			using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal))
				deflate.Write(inputBytes, 0, inputBytes.Length);
			return output.ToArray();
		}
	}

	public static byte[] Decompress(byte[] inputBytes)
	{
		using (MemoryStream output = new MemoryStream())
		{
			using (DeflateStream inflate = new DeflateStream(new MemoryStream(inputBytes), CompressionMode.Decompress))
				inflate.CopyTo(output);
			return output.ToArray();
		}
	}
}
