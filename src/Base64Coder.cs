using System;
using System.Text;

namespace IU_LogDataRS
{
    /// <summary>
    /// Decodes the Base64 text of the device's packets.
    /// </summary>
    public class Base64Coder
    {
        /// <summary>
        /// Decodes the first len bytes of src into dst and returns the decoded length. Line breaks
        /// in the text are skipped.
        /// </summary>
        public int Base64Decode(byte[] dst, byte[] src, int len)
        {
            byte[] decoded = Convert.FromBase64String(Encoding.ASCII.GetString(src, 0, len));
            Array.Copy(decoded, dst, decoded.Length);
            return decoded.Length;
        }
    }
}
