namespace Ace.Ble.Common
{
    /// <summary>
    /// CRC-32C (Castagnoli): reflected polynomial 0x82F63B78, initial value and final XOR 0xFFFFFFFF.
    /// </summary>
    public class Crc32C
    {
        private const uint Polynomial = 0x82F63B78;
        private static readonly uint[] Table = CreateTable();

        /// <summary>
        /// Returns the CRC of the bytes, most significant byte first.
        /// </summary>
        public byte[] ComputeHash(byte[] bytes)
        {
            var crc = 0xFFFFFFFF;
            foreach (var b in bytes)
            {
                crc = (crc >> 8) ^ Table[(crc ^ b) & 0xFF];
            }
            crc = ~crc;
            return new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                var entry = i;
                for (var bit = 0; bit < 8; bit++)
                {
                    entry = (entry & 1) != 0 ? (entry >> 1) ^ Polynomial : entry >> 1;
                }
                table[i] = entry;
            }
            return table;
        }
    }
}
