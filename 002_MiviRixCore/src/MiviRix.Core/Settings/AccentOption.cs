/*
 * Names an accent colour with its dark-theme and light-theme hex values.
 */
namespace MiviRix.Core.Settings;

public sealed record AccentOption(string Key, string Name, string Dark, string Light);
