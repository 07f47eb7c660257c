/*
 * Maps wind strength to a barb colour from a nine-colour scale.
 */
using System.Drawing;

namespace SquidShared
{
    public static class VariableColor
    {
        private static Color[] BarbColors = { Color.Turquoise, Color.DarkCyan, Color.Blue, Color.LimeGreen, Color.Green, Color.DarkRed, Color.Red, Color.Purple, Color.Black };

        private static int GetBarbIndice(double windStrength)
        {
            // Each colour covers five units starting at 2: strengths from 2 up to 7 give index 0,
            // 7 gives 1, and 44 gives 8. Truncation toward zero also puts 1 at index 0.
            return (int)((windStrength - 2) / 5);
        }

        public static Color GetBarbColor(double windStrength)
        {
            var indice = GetBarbIndice(windStrength);
            // Indices past the table reuse the last colour; for example, a strength of 47 gives
            // index 9.
            if (indice >= BarbColors.Length)
                return BarbColors[BarbColors.Length - 1];
            return BarbColors[indice];
        }
    }
}
