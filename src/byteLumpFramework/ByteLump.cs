using System.Linq;

namespace com.dorbeza.meposconnect.byteLumpFramework
{
    /// <summary>
    /// A lump of bytes passed between processors; sizeInBytes counts the bytes of payload in use.
    /// </summary>
    public class ByteLump
    {
        public byte[] payload;
        public int sizeInBytes;

        public ByteLump(int size)
        {
            payload = new byte[size];
            sizeInBytes = size;
        }

        public ByteLump(byte[] b)
        {
            payload = b;
            sizeInBytes = b.Length;
        }

        /// <summary>
        /// Copies the bytes, so the source array can be reused afterwards.
        /// </summary>
        public ByteLump(byte[] b, int offset, int length)
            : this(length)
        {
            System.Array.Copy(b, offset, payload, 0, length);
        }

        /// <summary>
        /// The bytes in use as hex pairs, for example "4e 02 00".
        /// </summary>
        public string toString()
        {
            return string.Join(" ", payload.Take(sizeInBytes).Select(b => b.ToString("x2")));
        }
    }
}
