namespace MiviRix.App.ViewModels;

/// <summary>Fila de la tabla de archivos grandes: el archivo, la carpeta en que está, su tamaño y su ruta.</summary>
public sealed record BigFileRow(string Name, string Folder, string SizeText, string Path);

/// <summary>Fila de la tabla de caídas: cuándo, cuánto duró, la causa y si sigue en curso.</summary>
public sealed record OutageRow(string When, string DurationText, string Cause, bool Ongoing);

/// <summary>Fila de la "hoja de vida": el dato tal como se va a guardar, para revisarlo antes de mandarlo.</summary>
public sealed record SheetRow(string Label, string Value);
