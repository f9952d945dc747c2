namespace MiviRix.App.Controls;

/// <summary>Una casilla del mapa de uso del disco: nombre, tamaño (para el área), tamaño en texto y la
/// carpeta que representa (FolderNode), o null si agrupa archivos sueltos u otras carpetas.</summary>
public sealed record TreemapItem(string Label, long Size, string SizeText, object? Tag);
