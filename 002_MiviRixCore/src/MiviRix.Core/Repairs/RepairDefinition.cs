using System.Text.RegularExpressions;

namespace MiviRix.Core.Repairs;

/// <summary>
/// Una reparación es una PIEZA de datos: no-op, resultado e impacto son conmutables por
/// referencia como en 1.x, y aun así el catálogo gana filtro, ordenación, extensión sin
/// tocar el Shell y pruebas de todas a la vez.
///
/// <para>Antirregresión: el catálogo va en POSICIONES, así que
/// añadir una reparación al final NO mueve a ninguna existente, pero
/// REORDENAR o INSERTAR por el MEDIO sí: cada <see cref="Id"/> es una llave ESTABLE con
/// la que vuelven la lista de protegidos, la puntuación de «Sugeridas» y el histórico.
/// Renombrar uno olvida al usuario en silencio, y <c>DisabledRepairsTest.Every_disabled_id_names_a_repair_that_exists</c>
/// no puede detectarlo.</para>
/// </summary>
public sealed record RepairDefinition
{
    /// <summary>Identificador estable; valor del argumento <c>--run</c> del binario admin.</summary>
    public required string Id { get; init; }
    public required string Category { get; init; }
    public required string Name { get; init; }
    public required string Description { get; init; }

    /// <summary>En qué toca la reparación, en una frase.</summary>
    public required string Modifies { get; init; }

    /// <summary>La orden que se ejecutará, tal cual, para mostrarla al técnico.</summary>
    public required string CommandText { get; init; }

    /// <summary>Glifo de la cuadrícula; por omisión el de reparación.</summary>
    public string Glyph { get; init; } = "\uE90F";
    public RepairRisk Risk { get; init; }
    /// <summary>
    /// Defaults to true, so a repair that runs unelevated must set false explicitly.
    /// </summary>
    public bool RequiresAdmin { get; init; } = true;
    public bool RequiresRestart { get; init; }

    /// <summary>Corta la red un instante: el Asistente avisa antes.</summary>
    public bool CutsNetwork { get; init; }
    public bool OffersRestorePoint { get; init; }

    /// <summary>Solo diagnósticos, monitores y sondas: sin etiqueta de impacto y sin confirmación.</summary>
    public bool IsInfo { get; init; }

    /// <summary>
    /// Texto de confirmación específico. Cuando una reparación reinicia el PC,
    /// genérico no basta: el usuario tiene que oírlo explícitamente.
    /// </summary>
    public string? Confirm { get; init; }

    /// <summary>
    /// Cuánto tarda, como texto orientativo; orden de magnitud, que carga y disco mandan.
    /// </summary>
    public string Duration { get; init; } = "";

    /// <summary>Si recibe un valor que el usuario teclea, y cómo se introduce.</summary>
    public RepairParameterKind Parameter { get; init; }

    /// <summary>La sugerencia que se ofrece de entrada (p. ej. la letra de unidad del sistema).</summary>
    public string ParameterDefault { get; init; } = "";

    /// <summary>
    /// Gets the context so that log lines, progress and command results all go through
    /// RepairContext and never touch the UI.
    /// </summary>
    public required Func<RepairContext, Task<RepairOutcome>> Run { get; init; }
}

/// <summary>
/// Contexto de ejecución: la única vía por la que una reparación habla con el mundo. Sus
/// delegados son los del visor o los del protocolo; ni una línea de UI, así que las
/// reparaciones se prueban con <c>_ =&gt; { }</c> y sin ventana alguna.
///
/// <para>Lleva el parámetro que el usuario ha tecleado, porque el
/// reparador corre aparte y <c>Argv()</c> no transportaba valores.</para>
///
/// <para><b>Las salidas a nivel de reparación también se acumulan</b>. El
/// <see cref="RepairOutcome"/> solo conserva un resumen de 300 caracteres
/// (<c>Shorten</c>): el detalle de las acciones que muestra el visor NO se llevaba al
/// informe, y colgar un <c>Detail</c> de cada llamada en cada sitio habría duplicado buena
/// parte de las reparaciones. Así que cada ejecución se acumula aquí y el native ADJUNTA
/// su transcripción al registro de reparación (la confirmación del
/// reparador y la del código salen en el mismo informe).</para>
/// </summary>
public sealed class RepairContext(
    string parameter, Action<string> log, Action<double?> progress, CancellationToken ct)
{
    public string Parameter { get; } = parameter;
    /// <summary>
    /// One token for the whole repair: every RunAsync call passes this same token.
    /// </summary>
    public CancellationToken Token { get; } = ct;

    /// <summary>Todo lo ejecutado en esta reparación, en orden.</summary>
    public List<CommandResult> Results { get; } = [];

    public void Log(string line) => log(line);

    public void Progress(double? value) => progress(value);

    /// <summary>
    /// Ejecuta y vuelca la salida, detectando porcentajes (SFC, CHKDSK, Dism emiten «45 %»)
    /// para que la barra sea honesta. Pedir el flujo aquí y no en el llamador es lo que evita
    /// que cada reparación repita el copia-pega de buffers de salida (1.0.1).
    /// </summary>
    public async Task<CommandResult> RunAsync(CommandSpec spec)
    {
        // Echoing the command first lets the transcript show which command produced the lines that
        // follow.
        Log("> " + spec.Display);
        // The caller's Live flag is overridden to true, so output always streams line by line
        // through this callback, whatever the spec says.
        CommandResult result = await CommandRunner.RunAsync(spec with { Live = true }, line =>
        {
            Log(line);
            // The pattern takes up to three digits and one decimal, so "45 %", "45,5%" and "999 %"
            // all match at this point.
            Match match = Percent.Match(line);
            // The comma becomes a dot and parsing uses the invariant culture, so "45,5" reads as
            // 45.5 on any locale. Values above 100 are dropped rather than sent to the bar.
            if (match.Success && double.TryParse(
                    match.Groups[1].Value.Replace(',', '.'),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out double value) && value <= 100)
            {
                // Only values from 0 to 100 reach the bar from here; null is never sent by this
                // method.
                Progress(value);
            }
        }, Token);

        // Sin este aviso un corte por tiempo se leería como un fallo corriente.
        if (result.TimedOut) Log("[MiviRix] Tiempo máximo superado: comando detenido.");

        // El visor ocultaba los dos códigos y el HRESULT: junto a un histórico de reparaciones
        // o SFC había que decodificarlos a mano. Y quedaba fuera del EXPORTADO
        // («solo se registran las reparaciones», sin su confirmación).
        Log($"[MiviRix] Código de salida: {result.ExitCode} (0x{result.ExitCode:X8})");
        // Added only after the command ends, timed-out runs included, so Results holds one entry
        // per RunAsync call in call order.
        Results.Add(result);
        return result;
    }

    // Las cadenas de progreso de SFC/CHKDSK/Dism: «45 %» o «Verificación: 12 % completado».
    private static readonly System.Text.RegularExpressions.Regex Percent = new(
        @"(\d{1,3}(?:[.,]\d)?)\s?%", System.Text.RegularExpressions.RegexOptions.Compiled);
}
