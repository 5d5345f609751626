using UnityEngine;

namespace ENDGames.Graphics
{
	/// <summary>
	/// An image decoded from downloaded or cached bytes (PNG or JPG).
	/// </summary>
	public class TextureImage
	{
		private Texture2D m_Texture;

		public TextureImage(Texture2D texture)
		{
			m_Texture = texture;
		}

		public Texture2D GetTexture2D()
		{
			return m_Texture;
		}
	}

	public static class TextureImageFactory
	{
		/// <summary>
		/// Decodes the bytes into a texture; bytes that are no image leave the texture empty.
		/// </summary>
		public static TextureImage LoadTexture(byte[] bytes)
		{
			Texture2D texture = new Texture2D(2, 2);
			if (null != bytes)
			{
				texture.LoadImage(bytes);
			}
			return new TextureImage(texture);
		}
	}
}
