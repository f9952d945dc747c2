/*
 * Holds one Wi-Fi channel, its network count and its band.
 */
namespace MiviRix.Core.Maintenance;

public sealed record WifiChannel(int Channel, int Networks, bool Is5GHz);
