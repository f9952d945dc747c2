namespace MiviRix.Core.Repairs;

/// <summary>Un script de reanimación de drivers: qué hace, qué cambia y cuánto de serio es.</summary>
public sealed record DriverScript(
    /// <summary>Clave estable del script.</summary>
    string Key,
    /// <summary>Nombre en lenguaje llano.</summary>
    string Name,
    /// <summary>Para qué sirve.</summary>
    string Explanation,
    /// <summary>Qué cambia en el equipo cuando se aplica.</summary>
    string Effect,
    RepairRisk Risk,
    /// <summary>Si necesita que MiviRix esté abierto como administrador.</summary>
    bool NeedsAdmin,
    /// <summary>Construye el guion: recibe el grupo elegido y devuelve el guion ya concreto.</summary>
    Func<DriverScriptGroup, string> Build,
    /// <summary>Si solo sirve con un grupo de audio.</summary>
    bool OnlyAudio = false,
    /// <summary>Texto del aviso que sale en la ventana de confirmación (vacío si no toca ninguno).</summary>
    string Confirm = "");
