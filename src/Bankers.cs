namespace AvatarBanker
{
    /// <summary>
    /// The two computer bankers' avatar descriptions, for new AvatarDescription(byte[]).
    /// They are made from a fixed formula, so the same bytes come back every time.
    /// </summary>
    public static class Bankers
    {
        #region Fields

        // An avatar description is 1021 bytes long.
        const int DESCRIPTIONLENGTH = 1021;

        #endregion

        #region Bankers

        /// <summary>
        /// The banker: a man of middle height.
        /// </summary>
        public static byte[] GetBanker()
        {
            return CreateDescription(17, 128);
        }

        /// <summary>
        /// The other banker: a taller man.
        /// </summary>
        public static byte[] GetAlternateBanker()
        {
            return CreateDescription(101, 200);
        }

        /// <summary>
        /// A fresh description each call, so nobody can change the bankers.
        /// Byte 0 is even (male body); byte 1 is the height.
        /// </summary>
        static byte[] CreateDescription(int seed, byte height)
        {
            byte[] description = new byte[DESCRIPTIONLENGTH];

            for (int i = 0; i < description.Length; i++)
            {
                // Shift binds looser than the multiply, so this is ((i * 37 + seed) * 13) >> 2,
                // cut to its low 8 bits. With seed 17: i = 0 gives 221 >> 2 = 55, and i = 1 gives
                // 702 >> 2 = 175.
                description[i] = (byte)((i * 37 + seed) * 13 >> 2);
            }

            // Clears only the lowest bit and leaves the formula's other bits.
            description[0] &= 0xFE;
            // The height replaces whatever the formula put here.
            description[1] = height;

            return description;
        }

        #endregion
    }
}
