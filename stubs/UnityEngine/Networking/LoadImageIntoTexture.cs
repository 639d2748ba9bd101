// Stand-in for Unity's WWW.LoadImageIntoTexture: nothing is decoded or drawn; the blank texture
// takes the size a PNG's header gives, other data leaves it as it was.
namespace UnityEngine
{
    public partial class WWW
    {
        public void LoadImageIntoTexture(Texture2D texture)
        {
            texture.StandInLoadImage(bytes);
        }
    }

    public partial class Texture2D
    {
        internal void StandInLoadImage(byte[] data)
        {
            // PNG: 8-byte signature, then the IHDR chunk with width and height (big-endian) at 16 and 20.
            if (data == null || data.Length < 24 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G')
                return;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
        }
    }
}
