/*
 * A portal holds a name, a time value, a position, a rotation and a 512x256 screenshot stored as
 * raw RGBA bytes. Load(Stream) reads these fields in a fixed order, with the pixel bytes last, and
 * the dictionary overload reads them by key. Both loads rebuild mScreenShot from the bytes. Save
 * writes only the bytes, so the texture is always derived from mPixelData.
 */
using UnityEngine;
using System.IO;
using NWCommon;
using BlockEngine;

public class Portal 
{
    public Texture2D mScreenShot;
    public string mName;
    public Vector3 mPosition;
    public Vector3 mRotation;
    public float mMSec;

    const int scWidth = 512;
    const int scHeight = 256;

    /// <summary>
    /// Four bytes per pixel in r, g, b, a order, 512 * 256 * 4 = 524288 bytes; Load(Stream) fills
    /// this buffer in place, so its length sets how many bytes are read.
    /// </summary>
    byte[] mPixelData;

    public Portal()  {
        mMSec = 0.0f;
        mScreenShot = null;
        mPosition = Vector3.zero;
        mRotation = Vector3.zero;
        mPixelData = new byte[scWidth * scHeight * 4];
    }

    /// <summary>
    /// Each 4-byte group becomes one Color through Color32, which maps bytes 0..255 to channels
    /// 0..1.
    /// </summary>
    Color[] ConvertByteArrayToColorArray(byte[] buffer) {
        Color[] colBuffer = new Color[buffer.Length / 4];
        for (int i = 0; i< buffer.Length; i+=4) {
            Color32 col = new Color32(buffer[i + 0], buffer[i + 1], buffer[i + 2], buffer[i + 3]);
            colBuffer[i / 4] = col;
        }

        return colBuffer;
    }

    /// <summary>
    /// Scales each channel by 255 and truncates, so 0.5 becomes 127 rather than 128.
    /// </summary>
    byte[] ConvertColorArrayToByteArray(Color[] colBuffer) {
        byte[] buffer = new byte[colBuffer.Length * 4];
        for (int i = 0; i < colBuffer.Length; i++) {
            var col = colBuffer[i];
            buffer[i * 4 + 0] = (byte)(col.r * 255);
            buffer[i * 4 + 1] = (byte)(col.g * 255);
            buffer[i * 4 + 2] = (byte)(col.b * 255);
            buffer[i * 4 + 3] = (byte)(col.a * 255);
        }

        return buffer;
    }

    public void Set(string name) {
        mName = name;
    }

    void GetTextureFromScreenshot() {
        // A new texture is made on each load, and Apply uploads the pixels set just before it.
        mScreenShot = new Texture2D(scWidth, scHeight);

        mScreenShot.SetPixels(ConvertByteArrayToColorArray(mPixelData));
        mScreenShot.Apply();
    }

    public void Load(Stream s) {
        mName = s.ReadString();
        mMSec = s.ReadFloat();
        mPosition = s.ReadVector();
        mRotation = s.ReadVector();
        // Read may return fewer bytes than asked for, so it is called until all are in.
        int read = 0;
        while (read < mPixelData.Length) {
            int n = s.Read(mPixelData, read, mPixelData.Length - read);
            if (n <= 0) throw new EndOfStreamException();
            read += n;
        }

        GetTextureFromScreenshot();
    }

    public void Load(TemplatesDatabase.ValuesDictionary portal) {
        mName = portal.GetValue<string>("Name", mName);
        mMSec = portal.GetValue("Time", mMSec);
        mPosition =  portal.GetValue("Position", mPosition);
        mRotation = portal.GetValue("Rotation", mRotation);
        // When "Screen" is absent, the current buffer is kept as the default.
        mPixelData = portal.GetValue("Screen", mPixelData);

        GetTextureFromScreenshot();
    }
    public void Save(TemplatesDatabase.ValuesDictionary portal) {
        portal.SetValue("Name", mName);
        portal.SetValue("Time", mMSec);
        portal.SetValue("Position", mPosition);
        portal.SetValue("Rotation", mRotation);
        portal.SetValue("Screen", mPixelData);
    }

    public void Activate() {
    }
}
