// Stand-in for UnityEngine's Random (Unity engine): Range (int max exclusive, float max inclusive), value and InitState over a seedable System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static float value
        {
            get { return (float)(generator.Next() / (double)(int.MaxValue - 1)); }
        }

        public static void InitState(int seed)
        {
            // The same seed gives System.Random's sequence, not the numbers Unity's own generator
            // gives for that seed.
            generator = new System.Random(seed);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (minInclusive < maxExclusive)
            {
                return generator.Next(minInclusive, maxExclusive);
            }
            return generator.Next(maxExclusive + 1, minInclusive + 1);
        }
    }
}
