namespace DrateVex.Services
{
    /// <summary>
    /// Named counters: each call returns the next number of the named counter.
    /// </summary>
    public interface IGenerator
    {
        int GetGenerator(string generator);
    }
}
