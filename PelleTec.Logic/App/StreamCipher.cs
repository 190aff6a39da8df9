namespace App
{
    /// <summary>
    /// The encoding of encoded script files and of TransformStream: a plain symmetric transform
    /// with one key. Each byte is shifted by the key byte at its place in the buffer;
    /// Encode undoes Decode and the other way round. Both work in place on
    /// buffer[offset..offset+count), the key starting at offset.
    /// </summary>
    public class StreamCipher
    {
        private readonly byte[] key;

        public StreamCipher(byte[] key)
        {
            this.key = (byte[])key.Clone();
        }

        /// <summary>Decodes buffer[offset..offset+count) in place.</summary>
        public void Decode(byte[] buffer, int count, int offset = 0)
        {
            for (int i = 0; i < count; i++)
            {
                buffer[offset + i] = (byte)(buffer[offset + i] - key[i % key.Length]);
            }
        }

        /// <summary>Encodes buffer[offset..offset+count) in place: the inverse of Decode.</summary>
        public void Encode(byte[] buffer, int count, int offset = 0)
        {
            for (int i = 0; i < count; i++)
            {
                buffer[offset + i] = (byte)(buffer[offset + i] + key[i % key.Length]);
            }
        }
    }
}
