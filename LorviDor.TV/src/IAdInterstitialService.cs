/*
 * Interstitial ad service contract: integer timer setting, start/stop of service and broadcast
 * receiver.
 */
namespace LorviDor.TV
{
    public interface IAdInterstitialService
    {
        void SetTimer(int timer);
        void StartService();
        void StopService();
        void StartBroadcastReceiverService();
        void StopBroadcastReceiverService();
    }
}
