/*
 * Single parameterless Get returning the base address string implementers supply.
 */
namespace LorviDor.TV
{
    public interface IBaseUrl
    {
        string Get();
    }
}
