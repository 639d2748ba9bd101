namespace Mitosis
{
    // IRandom
    //
    // A seeded source of random numbers, as RandomService hands them out.
    //
    public interface IRandom
    {
        int Seed { get; }
        int Next();
        int Next(int max);
        int Next(int min, int max);
        float NextFloat();
        float NextFloat(float max);
        float NextFloat(float min, float max);
        double NextDouble();
        double NextDouble(double max);
        double NextDouble(double min, double max);
        void NextBytes(byte[] buffer);
    }
}
