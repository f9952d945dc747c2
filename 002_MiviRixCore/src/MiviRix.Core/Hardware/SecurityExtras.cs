using System.Management;

namespace MiviRix.Core.Hardware;

// BitLocker: los discos cifrados y los que quedaron a medias (en cifrado o descifrado). Solo se lee.
public sealed record BitLockerVolume(string Drive, bool? Protected, string Status);

public static class SecurityExtras
{
  public static IReadOnlyList<BitLockerVolume> ReadBitLocker()
  {
    var list = new List<BitLockerVolume>();
    foreach (var o in SystemInventory.Query(
      "SELECT DriveLetter, ProtectionStatus, ConversionStatus FROM Win32_EncryptableVolume",
      @"root\CIMV2\Security\MicrosoftVolumeEncryption"))   // espacio de nombres propio de BitLocker
    {
      var letter = SystemInventory.Str(o, "DriveLetter");
      // Volumes without a drive letter are left out.
      if (letter.Length == 0) continue;
      var prot = SystemInventory.Int(o, "ProtectionStatus");
      var conv = SystemInventory.Int(o, "ConversionStatus");
      // ProtectionStatus 0 maps to false, 1 to true and any other code to null. An unlisted
      // ConversionStatus gives an empty status.
      list.Add(new BitLockerVolume(letter, prot == 0 ? false : prot == 1 ? true : null,
        conv switch { 0 => "Sin cifrar", 1 => "Cifrada", 2 => "Cifrando...", 3 => "Descifrando...", 4 or 5 => "Cifrado en pausa", _ => "" }));
    }
    return list;
  }

  // Cuentas locales y cuáles están en el grupo Administradores (o Administrators).
  public static IReadOnlyList<LocalAccount> ReadAccounts()
  {
    // The Administrators group name depends on the system language, so both the Spanish and
    // English names are queried and merged. Each member is the text after the last Name=" minus
    // the closing quote, so ...Domain="PC",Name="Ana" gives Ana; without that marker it yields an
    // empty entry.
    var admins = SystemInventory.Query(
        @"SELECT PartComponent FROM Win32_GroupUser WHERE GroupComponent=""Win32_Group.Domain='" + System.Environment.MachineName + @"',Name='Administradores'""")
      .Concat(SystemInventory.Query(
        @"SELECT PartComponent FROM Win32_GroupUser WHERE GroupComponent=""Win32_Group.Domain='" + System.Environment.MachineName + @"',Name='Administrators'"""))
      .Select(g => SystemInventory.Str(g, "PartComponent"))
      .Select(p => p.LastIndexOf("Name=\"", StringComparison.Ordinal) is var k && k >= 0 ? p.Substring(k + 6).TrimEnd('"') : "")
      .ToHashSet(StringComparer.OrdinalIgnoreCase);

    // Enabled is the inverse of Disabled. Accounts with an empty name are dropped, so an empty
    // admin entry never marks anyone.
    return SystemInventory.Query("SELECT Name, Disabled, PasswordRequired, LocalAccount FROM Win32_UserAccount WHERE LocalAccount=True")
      .Select(u => new LocalAccount(
        SystemInventory.Str(u, "Name"), !SystemInventory.Bool(u, "Disabled"),
        SystemInventory.Bool(u, "PasswordRequired"), admins.Contains(SystemInventory.Str(u, "Name"))))
      .Where(a => a.Name.Length > 0).ToList();
  }

  // Programas instalados con nombre de optimizadores, actualizadores de drivers, limpiadores de
  // registro y barras o navegadores añadidos: invasivos y casi siempre no deseados por el usuario.
  // Nunca se borran solos: se muestran para revisar y, si procede, desinstalar con su propio
  // desinstalador.
  static readonly string[] Suspicious =
  {
    "Driver Booster", "Driver Easy", "DriverMax", "Driver Updater", "Driver Support",
    "Advanced SystemCare", "Advanced PC Cleaner", "PC Cleaner", "PC Accelerate", "PC Optimizer",
    "PC Speed", "SpeedUpMyPC", "WinZip Driver", "WinZip System Utilities", "Reimage", "Restoro",
    "Fortect", "Segurazo", "SAntivirus", "ByteFence", "MyPC Backup", "OneSafe", "Web Companion",
    "Wave Browser", "Shift Browser", "OneLaunch", "Ask Toolbar", "Conduit", "Mindspark", "Baidu",
    "Hola VPN", "Search Protect", "Yontoo", "Smart PC Fixer", "Systweak", "Advanced Driver Updater",
    "Total PC Cleaner", "MacKeeper", "Tweaking.com", "RegClean", "Registry Cleaner", "Clean Master",
    "Auslogics BoostSpeed", "Glary Utilities", "IObit Uninstaller", "Iobit Malware Fighter",
    "PDFOnline", "PDF Pro", "Easy PDF", "Manual Guru", "Weather Watcher", "Wajam", "Superfish",
    "Crossrider", "Opera GX Ad",
  };

  /// <summary>
  /// Matching is a case-insensitive substring test, so "PC Cleaner" also hits "Total PC Cleaner".
  /// Distinct keeps each name once.
  /// </summary>
  public static IReadOnlyList<string> FindSuspicious(IEnumerable<Models.InstalledProgram> programs) =>
    programs.Where(p => Suspicious.Any(s => p.Name.Contains(s, StringComparison.OrdinalIgnoreCase)))
            .Select(p => p.Name).Distinct().ToList();
}

public sealed record LocalAccount(string Name, bool Enabled, bool PasswordRequired, bool IsAdmin);
