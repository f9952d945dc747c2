namespace MiviRix.App;

/// <summary>Dónde se guardan los informes: en el Escritorio o en Descargas (se guarda por nombre).</summary>
public enum ReportDestination { Escritorio, Descargas }
