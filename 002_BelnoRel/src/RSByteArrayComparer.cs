using System.Collections.Generic;
using System.Linq;

namespace BelnoRel
{
    /// <summary>
    /// Compares byte arrays by content, so they can key a dictionary.
    /// </summary>
    public class RSByteArrayComparer : IEqualityComparer<byte[]>
    {
        public bool Equals(byte[] x, byte[] y)
        {
            if (x == null || y == null)
                return x == y;
            return x.SequenceEqual(y);
        }

        public int GetHashCode(byte[] obj)
        {
            int hash = 17;
            foreach (byte b in obj)
                hash = hash * 31 + b;
            return hash;
        }
    }
}
