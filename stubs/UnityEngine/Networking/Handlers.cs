// Stands in for Unity's upload/download handlers: byte buffers that UnityWebRequest sends and fills.
using System.Text;

namespace UnityEngine.Networking
{
	public class UploadHandler
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data)
		{
			this.data = data;
		}
	}

	public class DownloadHandler
	{
		byte[] received;

		public byte[] data { get { return received; } }
		public string text { get { return received == null ? null : Encoding.UTF8.GetString(received); } }

		internal virtual void Receive(byte[] body)
		{
			received = body;
		}
	}

	public class DownloadHandlerBuffer : DownloadHandler
	{
	}

	public class DownloadHandlerTexture : DownloadHandler
	{
		Texture2D content;

		public DownloadHandlerTexture()
		{
		}

		public DownloadHandlerTexture(bool readable)
		{
		}

		// The image keeps its size (read from the PNG header); the stand-in does not decode pixels.
		public Texture2D texture
		{
			get
			{
				byte[] png = data;
				// Unlike Unity, which decodes the pixels, this takes only the big-endian width at
				// byte 16 and height at byte 20; data that is not a PNG gives an 8x8 texture.
				if (content == null && png != null)
				{
					bool isPng = png.Length >= 24 && png[1] == 'P' && png[2] == 'N' && png[3] == 'G';
					content = isPng ? new Texture2D(BigEndian(png, 16), BigEndian(png, 20)) : new Texture2D(8, 8);
				}
				return content;
			}
		}

		public static Texture2D GetContent(UnityWebRequest www)
		{
			return ((DownloadHandlerTexture)www.downloadHandler).texture;
		}

		static int BigEndian(byte[] b, int at)
		{
			return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
		}
	}
}
