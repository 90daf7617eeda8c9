// Stand-in for UnityEngine.Random (Unity cannot run here): seeded pseudo-random numbers, so runs repeat.
namespace UnityEngine
{
    public static partial class Random
    {
        static System.Random s_random = new System.Random(0);

        public static void InitState(int seed) { s_random = new System.Random(seed); }
        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value { get { return (float)(s_random.Next(0, 16777217) / 16777216.0); } }
        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }
        /// <summary>An int in [min, max): max excluded, min returned when the range is empty.</summary>
        public static int Range(int min, int max) { return max > min ? s_random.Next(min, max) : min; }
        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) { return p; }
                }
            }
        }
    }
}
