namespace MiviRix.Core;

public static class Diagnostics
{
    private static readonly HashSet<string> Reported = new();

    /// <summary>
    /// Avisa la primera vez que falla cada comprobación (si no, un fallo en bucle
    /// —p. ej. una sonda en cada refresco— escribiría el mismo error una y otra vez).
    /// </summary>
    public static System.Action<string, System.Exception>? ErrorSink { get; set; }

    public static void Report(string context, System.Exception ex)
    {
        lock (Reported)
        {
            if (!Reported.Add(context)) return;
        }
        try { ErrorSink?.Invoke(context, ex); } catch { }
    }
}
