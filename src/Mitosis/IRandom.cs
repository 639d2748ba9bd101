namespace Mitosis
{
    // IRandom
    //
    // A seeded source of random numbers, as RandomService hands them out.
    //
    public interface IRandom
    {
        int Next();
        int Next(int max);
        float NextFloat(float max);
        double NextDouble();
    }
}
