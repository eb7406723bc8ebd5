// Stand-in for UnityEngine's WebCamTexture and WebCamDevice (Unity engine): one virtual camera when env UNITY_WEBCAM_IMAGE names a PNG/JPEG file, whose frames are that image.
using System;
using System.IO;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        private string m_Name;
        private bool m_IsFrontFacing;

        internal WebCamDevice(string name, bool isFrontFacing)
        {
            m_Name = name;
            m_IsFrontFacing = isFrontFacing;
        }

        public string name { get { return m_Name; } }

        public bool isFrontFacing { get { return m_IsFrontFacing; } }
    }

    public sealed class WebCamTexture : Texture
    {
        private const string ImageVariable = "UNITY_WEBCAM_IMAGE";
        private const int NoFrameSize = 16;

        private Color32[] frame;

        public WebCamTexture()
        {
            m_Width = NoFrameSize;
            m_Height = NoFrameSize;
        }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) : this()
        {
            this.deviceName = deviceName;
            // The requested size and frame rate are kept but never used; the frame always takes
            // the image's own size.
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFPS = requestedFPS;
        }

        public static WebCamDevice[] devices
        {
            get
            {
                return string.IsNullOrEmpty(Environment.GetEnvironmentVariable(ImageVariable))
                    ? new WebCamDevice[0]
                    : new[] { new WebCamDevice("Virtual Camera", false) };
            }
        }

        public string deviceName { get; set; }

        public float requestedFPS { get; set; }

        public int requestedWidth { get; set; }

        public int requestedHeight { get; set; }

        public bool isPlaying { get; private set; }

        // True while playing once a frame has been read.
        public bool didUpdateThisFrame
        {
            // Stays true on every frame while playing, unlike Unity, which is true only on frames
            // where a new camera image arrived.
            get { return isPlaying && frame != null; }
        }

        public int videoRotationAngle
        {
            // Fixed at 0, where Unity reports the camera's rotation on the device.
            get { return 0; }
        }

        public bool videoVerticallyMirrored
        {
            get { return false; }
        }

        public void Play()
        {
            isPlaying = true;
            if (frame != null)
            {
                return;
            }

            string path = Environment.GetEnvironmentVariable(ImageVariable);
            byte[] bytes = null;
            try
            {
                bytes = string.IsNullOrEmpty(path) ? null : File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                Debug.LogError("WebCamTexture: could not read " + path + ": " + e.Message);
            }

            int frameWidth;
            int frameHeight;
            Color32[] decoded;
            if (bytes != null && ImageDecoding.TryDecode(bytes, out frameWidth, out frameHeight, out decoded))
            {
                frame = decoded;
                m_Width = frameWidth;
                m_Height = frameHeight;
            }
            else if (bytes != null)
            {
                Debug.LogError("WebCamTexture: " + path + " is not a PNG or JPEG image");
            }
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public Color32[] GetPixels32(Color32[] colors = null)
        {
            int length = m_Width * m_Height;
            if (colors == null || colors.Length != length)
            {
                colors = new Color32[length];
            }
            if (frame != null)
            {
                Array.Copy(frame, colors, length);
            }
            return colors;
        }
    }
}
