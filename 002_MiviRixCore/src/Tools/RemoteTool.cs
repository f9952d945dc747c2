namespace MiviRix.Core.Tools;

/// <summary>Una herramienta de escritorio remoto conocida.</summary>
/// <param name="DownloadUrl">Web oficial, siempre la más segura.</param>
/// <param name="Signer">Editor que firma el programa, para comprobar que no es falso.</param>
/// <param name="InstalledPaths">Sitios típicos donde deja el programa si ya está en el equipo.</param>
public sealed record RemoteTool(
    string Name,
    string FileName,
    string DownloadUrl,
    string Signer,
    string[] InstalledPaths
);
