/*
 * Defines repair risk, status, output kind and parameter kind enums, each valued from zero.
 */
namespace MiviRix.Core.Repairs;

public enum RepairRisk { Seguro, Moderado, Avanzado, Confirmacion }
public enum RepairStatus { Info, Correcto, Atencion, Problema, Critico }
public enum OutputKind { Oem, Unicode, Utf8 }

public enum RepairParameterKind { None, Host, Drive, UsbDevice, Folder }
