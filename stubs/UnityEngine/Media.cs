// Stand-in for the Unity engine: textures and sprites (blank placeholders that keep their size, with
// real PNG files), the screen capture, and WWW, which has no network here and ends with an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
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

        /// <summary>The screen is blank here: the region read is black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = destY; y < Math.Min(height, destY + (int)source.height); y++)
                Array.Clear(pixels, (y * width + destX) * 3, Math.Max(0, Math.Min(width - destX, (int)source.width)) * 3);
        }

        /// <summary>Sends the pixels to the graphics card in Unity; there is none here.</summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                raw.Write(pixels, y * width * 3, width * 3);
            }
            MemoryStream packed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Fastest, true))
                raw.WriteTo(z);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            PutInt(header, 0, width);
            PutInt(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Reads a PNG of 8-bit RGB rows with no filter, as EncodeToPNG writes them.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;
            MemoryStream packed = new MemoryStream();
            int w = 0, h = 0;
            for (int at = 8; at + 8 <= data.Length;)
            {
                int length = GetInt(data, at);
                string type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
                if (type == "IHDR")
                {
                    w = GetInt(data, at + 8);
                    h = GetInt(data, at + 12);
                }
                else if (type == "IDAT")
                    packed.Write(data, at + 8, length);
                at += length + 12;
            }
            packed.Position = 0;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(packed, CompressionMode.Decompress))
                z.CopyTo(raw);
            width = w;
            height = h;
            pixels = new byte[w * h * 3];
            byte[] rows = raw.ToArray();
            for (int y = 0; y < h && (y + 1) * (w * 3 + 1) <= rows.Length; y++)
                Array.Copy(rows, y * (w * 3 + 1) + 1, pixels, y * w * 3, w * 3);
            return true;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            PutInt(head, 0, data.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head);
            s.Write(data);
            uint crc = 0xffffffff;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
            }
            byte[] end = new byte[4];
            PutInt(end, 0, (int)~crc);
            s.Write(end);
        }

        static void PutInt(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static int GetInt(byte[] b, int at) { return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a PNG of the blank screen under persistentDataPath, with the name as given.</summary>
        public static void CaptureScreenshot(string filename)
        {
            Texture2D shot = new Texture2D(Screen.width, Screen.height);
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename), shot.EncodeToPNG());
        }
    }

    /// <summary>No network here: every fetch ends at once with an error and an empty texture.</summary>
    public class WWW : CustomYieldInstruction
    {
        public readonly string url;
        public WWW(string url)
        {
            this.url = url;
            Debug.Log("WWW " + url + ": " + error);
        }

        public override bool keepWaiting { get { return false; } }
        public bool isDone { get { return true; } }
        public string error { get { return "Cannot resolve destination host (no network here)"; } }
        public Texture2D texture { get { return new Texture2D(0, 0); } }

        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
    }

    public class WWWForm
    {
        internal readonly List<string> entries = new List<string>();
        public void AddField(string fieldName, string value) { entries.Add(fieldName + "=" + value); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { entries.Add(fieldName + "=" + fileName + " (" + contents.Length + " bytes)"); }
    }
}
