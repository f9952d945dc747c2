namespace MiviRix.Core.Repairs;

/// <summary>Un grupo de dispositivos con los scripts que se le pueden aplicar.</summary>
public sealed record DriverScriptGroup(
    /// <summary>Clave estable del grupo.</summary>
    string Key,
    /// <summary>Nombre en lenguaje llano.</summary>
    string Name,
    /// <summary>Icono representado por un carácter.</summary>
    string Glyph,
    /// <summary>Filtro para elegir los dispositivos del grupo.</summary>
    string Filter,
    /// <summary>Para qué se usan, en una frase.</summary>
    string Explanation);
