/*
 * Contract for storing an options value of type T and reading it back.
 */
namespace AldeNix.Core.Bundlers
{
    public interface IBundler<T>
    {
        void Bundle(T options);
        T UnBundle();
    }
}
