// Stand-in for UnityEngine.Random (engine not available here): System.Random underneath.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random sRandom = new System.Random();

        // A value in [0, 1], both ends included.
        public static float value => sRandom.Next(0, 0x1000001) / (float)0x1000000;

        // Both ends included.
        public static float Range(float min, float max) => min + (max - min) * value;

        // min included, max excluded; min when they are equal; (max, min] when max < min.
        public static int Range(int min, int max)
        {
            if (min < max) return sRandom.Next(min, max);
            if (min > max) return min - sRandom.Next(0, min - max);
            return min;
        }
    }
}
