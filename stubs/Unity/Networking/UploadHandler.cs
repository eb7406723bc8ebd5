// Stand-in for UnityEngine.Networking's UploadHandler and UploadHandlerRaw (Unity engine): the request body and its content type.
using System;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        private byte[] payload;

        internal UploadHandler(byte[] data)
        {
            payload = data;
        }

        public byte[] data
        {
            get { return payload; }
        }

        // Null means the request's Content-Type header, else application/octet-stream.
        public string contentType { get; set; }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) : base(data)
        {
        }
    }
}
