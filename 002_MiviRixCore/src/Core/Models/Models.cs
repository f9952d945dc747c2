/*
 * Defines severity, category and drive-health enums; severity values rise from Ok=0 to Critical=3.
 */
namespace MiviRix.Core.Models;

public enum CheckSeverity { Ok, Info, Warning, Critical }

public enum CheckCategory { Hardware, Seguridad, Sistema, Red }

public enum DriveHealth { Unknown, Good, Caution, Bad }
