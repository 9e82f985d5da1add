/*
 * Single-call contract: implementers show an ad through ShowAdd.
 */
namespace LorviDor.TV
{
    public interface IAdMobViewDialog
    {
        void ShowAdd();
    }
}
