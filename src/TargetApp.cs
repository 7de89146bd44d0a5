/*
 * Four application names, numbered 0 to 3 in declared order.
 */
namespace TransportManager
{
    enum TargetApp
    {
        zulu,
        TransportManager,
        PackageManager,
        PackageUtility
    }
}
