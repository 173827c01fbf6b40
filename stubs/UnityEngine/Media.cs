// Stand-in for the Unity engine: textures and sprites (blank placeholders that keep their size, with
// real PNG files), the screen capture, and WWW, which has no network here and ends with an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        byte[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGB24, bool mipChain = false)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 3];
        }

        /// <summary>
        /// The screen is blank here: the region read is black. As in Unity, reading before the frame
        /// has been drawn is an error.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            if (!Engine.frameDrawn)
                Debug.LogError("ReadPixels: the frame is still being drawn; read it after WaitForEndOfFrame");
            for (int y = destY; y < Math.Min(height, destY + (int)source.height); y++)
                Array.Clear(pixels, (y * width + destX) * 3, Math.Max(0, Math.Min(width - destX, (int)source.width)) * 3);
        }

        /// <summary>Sends the pixels to the graphics card in Unity; there is none here.</summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            MemoryStream png = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, png);
            return png.ToArray();
        }

        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlue);
            width = image.Width;
            height = image.Height;
            pixels = image.Data;
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite();
        }
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Writes a PNG of the blank screen under persistentDataPath, with the name as given, when the
        /// frame ends, as Unity does.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(Application.persistentDataPath, filename);
            Engine.endOfFrame.Add(() => File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG()));
        }
    }

    /// <summary>No network here: every fetch ends at once with an error and an empty texture.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url)
        {
            Debug.Log("WWW " + url + ": " + error);
        }

        public override bool keepWaiting { get { return false; } }
        public string error { get { return "Cannot resolve destination host (no network here)"; } }
        public Texture2D texture { get { return new Texture2D(0, 0); } }
        /// <summary>Releases the download in Unity; nothing is held here.</summary>
        public void Dispose() { }

        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
    }

    public class WWWForm
    {
        internal readonly List<string> entries = new List<string>();
        public void AddField(string fieldName, string value) { entries.Add(fieldName + "=" + value); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { entries.Add(fieldName + "=" + fileName + " (" + contents.Length + " bytes)"); }
    }
}
