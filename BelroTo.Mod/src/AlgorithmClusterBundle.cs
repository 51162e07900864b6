namespace BelroTo.Mod
{
    /// <summary>
    /// Point type of the clustering code; EpicCreateMap collects the tree positions as these.
    /// </summary>
    internal static class AlgorithmClusterBundle
    {
        public class Xy
        {
            public double X;
            public double Y;

            public Xy(double x, double y)
            {
                X = x;
                Y = y;
            }
        }
    }
}
