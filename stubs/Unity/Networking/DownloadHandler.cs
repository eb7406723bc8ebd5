// Stand-in for UnityEngine.Networking's DownloadHandler, DownloadHandlerBuffer and DownloadHandlerTexture (Unity engine): hold the response body once the request is done.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        private byte[] received;

        public bool isDone { get; private set; }

        public byte[] data
        {
            get { return received; }
        }

        public string text
        {
            get { return received == null ? "" : Encoding.UTF8.GetString(received); }
        }

        public virtual void Dispose()
        {
        }

        // Called by UnityWebRequest when the response is complete (null body on connection errors).
        internal virtual void ReceiveData(byte[] body)
        {
            received = body;
            isDone = true;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D decoded;

        public DownloadHandlerTexture()
        {
        }

        public DownloadHandlerTexture(bool readable)
        {
        }

        // The downloaded PNG/JPEG as a texture; a blank 8x8 texture when the body can't be decoded.
        public Texture2D texture
        {
            get
            {
                if (decoded == null)
                {
                    decoded = new Texture2D(8, 8);
                    if (data != null)
                    {
                        decoded.LoadImage(data);
                    }
                }
                return decoded;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            DownloadHandlerTexture handler = www.downloadHandler as DownloadHandlerTexture;
            if (handler == null)
            {
                throw new InvalidOperationException("Cannot get content from an unsupported DownloadHandler");
            }
            return handler.texture;
        }
    }
}
