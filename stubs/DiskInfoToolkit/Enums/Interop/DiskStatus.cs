// Stand-in de DiskInfoToolkit para MiviRix: el estado de salud de un disco que usa SmartReader.
namespace DiskInfoToolkit.Enums.Interop;

public enum DiskStatus { Unknown, Good, Caution, Bad }
