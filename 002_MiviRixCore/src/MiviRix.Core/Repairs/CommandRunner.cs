/*
 * Runs a fixed set of native tools by key, resolving each key to an absolute path and refusing
 * anything else, and captures their stdout and stderr into a CommandResult. A CommandSpec supplies
 * the tool, argument list, time limit, output encoding and live mode. RunAsync starts the process
 * without a shell, passes each non-empty output segment to an optional onLine callback and also
 * buffers the full text. The wait ends on exit, on the caller's token or on the spec's timeout;
 * the last two kill the process tree and set the matching flag.
 */
using System.Diagnostics;
using System.Text;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Repairs;

/// <summary>Resultado de un comando ejecutado.</summary>
public sealed record CommandResult
{
    public required string Command { get; init; } = "";
    public required string Arguments { get; init; } = "";
    public required DateTimeOffset StartTime { get; init; }
    public required DateTimeOffset EndTime { get; init; }
    public required int ExitCode { get; init; }
    public required string StandardOutput { get; init; } = "";
    public required string StandardError { get; init; } = "";
    public required bool TimedOut { get; init; }
    public required bool Cancelled { get; init; }

    /// <summary>
    /// A timed-out or cancelled run counts as failed even if ExitCode is 0, and a run killed before
    /// exiting carries -1.
    /// </summary>
    public bool Success => !TimedOut && !Cancelled && ExitCode == 0;
    /// <summary>
    /// Stderr is appended after a newline only when it is non-empty, so a run with no stderr
    /// returns stdout unchanged.
    /// </summary>
    public string Output => StandardError.Length > 0 ? StandardOutput + Environment.NewLine + StandardError : StandardOutput;
}

/// <summary>
/// Un comando a ejecutar: herramienta de la lista blanca, argumentos, tiempo máximo y codificación
/// de su salida. <see cref="Live"/> lee la salida carácter a carácter (progreso con '\r').
/// </summary>
public sealed record CommandSpec(string Tool, IReadOnlyList<string> Args, TimeSpan Timeout, OutputKind Output = OutputKind.Oem)
{
    /// <summary>Comando sin tiempo indicado: cinco minutos.</summary>
    public CommandSpec(string tool, IReadOnlyList<string> args) : this(tool, args, TimeSpan.FromMinutes(5)) { }

    /// <summary>
    /// When true, a background task reads stdout in raw chunks instead of through
    /// OutputDataReceived, so '\r'-only progress reaches onLine as it arrives; stderr stays
    /// line-based either way.
    /// </summary>
    public bool Live { get; init; }

    /// <summary>La línea de comando, para el registro.</summary>
    public string Display => Args.Count == 0 ? Tool : Tool + " " + string.Join(" ", Args);
}

/// <summary>
/// Ejecuta herramientas nativas de Windows por <b>lista blanca</b>: nombre clave → ruta absoluta,
/// sin <c>shell</c>, argumentos como lista, I/O redirigido y codificación explícita.
/// </summary>
public static class CommandRunner
{
    private static readonly string Sys32 = NativeSystem.System32;
    /// <summary>
    /// Keys compare case-insensitively, so "SFC" and "sfc" resolve to the same path; winget is the
    /// only entry under the per-user local application data folder.
    /// </summary>
    private static readonly Dictionary<string, string> Allowed = new(StringComparer.OrdinalIgnoreCase)
    {
        ["sfc"] = Path.Combine(Sys32, "sfc.exe"),
        ["dism"] = Path.Combine(Sys32, "Dism.exe"),
        ["chkdsk"] = Path.Combine(Sys32, "chkdsk.exe"),
        ["fsutil"] = Path.Combine(Sys32, "fsutil.exe"),
        ["defrag"] = Path.Combine(Sys32, "defrag.exe"),
        ["ipconfig"] = Path.Combine(Sys32, "ipconfig.exe"),
        ["netsh"] = Path.Combine(Sys32, "netsh.exe"),
        ["net"] = Path.Combine(Sys32, "net.exe"),
        ["route"] = Path.Combine(Sys32, "ROUTE.EXE"),
        ["arp"] = Path.Combine(Sys32, "ARP.EXE"),
        ["netstat"] = Path.Combine(Sys32, "NETSTAT.EXE"),
        ["nslookup"] = Path.Combine(Sys32, "nslookup.exe"),
        ["tracert"] = Path.Combine(Sys32, "TRACERT.EXE"),
        ["ping"] = Path.Combine(Sys32, "PING.EXE"),
        ["pnputil"] = Path.Combine(Sys32, "pnputil.exe"),
        ["powercfg"] = Path.Combine(Sys32, "powercfg.exe"),
        ["bcdedit"] = Path.Combine(Sys32, "bcdedit.exe"),
        ["bcdboot"] = Path.Combine(Sys32, "bcdboot.exe"),
        ["reagentc"] = Path.Combine(Sys32, "ReAgentc.exe"),
        ["shutdown"] = Path.Combine(Sys32, "shutdown.exe"),
        ["reg"] = Path.Combine(Sys32, "reg.exe"),
        ["mdsched"] = Path.Combine(Sys32, "MdSched.exe"),
        ["robocopy"] = Path.Combine(Sys32, "Robocopy.exe"),
        ["schtasks"] = Path.Combine(Sys32, "schtasks.exe"),
        ["cleanmgr"] = Path.Combine(Sys32, "cleanmgr.exe"),
        ["winget"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "WindowsApps", "winget.exe"),
        ["powershell"] = Path.Combine(Sys32, "WindowsPowerShell", "v1.0", "powershell.exe"),
        ["mpcmdrun"] = Path.Combine(NativeSystem.ProgramFiles, "Windows Defender", "MpCmdRun.exe"),
    };

    /// <summary>¿Está disponible la herramienta (existe su ejecutable en el sistema)?</summary>
    public static bool IsAvailable(string tool) => Allowed.TryGetValue(tool, out var path) && File.Exists(path);

    /// <summary>Ejecuta el comando y devuelve el resultado.</summary>
    public static async Task<CommandResult> RunAsync(CommandSpec spec, Action<string>? onLine = null, CancellationToken ct = default)
    {
        // An unknown key throws before any process is created, and a known key whose file is
        // missing throws FileNotFoundException next.
        if (!Allowed.TryGetValue(spec.Tool, out var exe))
        {
            throw new InvalidOperationException($"Herramienta no permitida: {spec.Tool}");
        }

        if (!File.Exists(exe))
        {
            throw new FileNotFoundException($"{spec.Tool} no está disponible en este Windows.", exe);
        }

        // Unicode means UTF-16 little-endian and Utf8 uses a UTF8Encoding without BOM; every other
        // OutputKind falls back to ConsoleTool's OEM encoding, and both streams share the choice.
        var encoding = spec.Output == OutputKind.Unicode ? Encoding.Unicode
            : spec.Output == OutputKind.Utf8 ? new UTF8Encoding(false) : ConsoleTool.OemEncoding();

        // UseShellExecute must be false for redirection and ArgumentList; ArgumentList quotes each
        // element separately, so an argument containing spaces reaches the tool as one argument.
        var psi = new ProcessStartInfo(exe)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            CreateNoWindow = true,
            StandardOutputEncoding = encoding,
            StandardErrorEncoding = encoding,
            WorkingDirectory = Sys32,
        };
        foreach (var arg in spec.Args)
        {
            psi.ArgumentList.Add(arg);
        }

        var output = new StringBuilder();
        var error = new StringBuilder();
        var start = DateTimeOffset.Now;

        using var p = new Process { StartInfo = psi };
        // Event-driven reads can fire on different thread-pool threads, hence the lock on each
        // buffer; a null Data marks end of stream and is ignored.
        void Handle(StringBuilder sb, string? data)
        {
            if (data is null)
            {
                return;
            }
            data = data.Replace("\0", "");
            lock (sb)
            {
                // The buffer keeps the whole line while onLine gets each trimmed '\r'-separated
                // piece, so "10%\r20%" is stored once but reported as "10%" then "20%".
                sb.AppendLine(data);
            }
            // El progreso en vivo puede llegar con '\r' sin salto de línea, por lo que se trocea también por '\r'.
            foreach (var part in data.Split('\r', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (part.Length > 0)
                {
                    onLine?.Invoke(part);
                }
            }
        }

        // Stdout is left unsubscribed in Live mode because the background reader consumes it, and
        // Process does not allow event-based and direct reads on the same stream.
        if (!spec.Live)
        {
            p.OutputDataReceived += (_, e) => Handle(output, e.Data);
        }
        p.ErrorDataReceived += (_, e) => Handle(error, e.Data);

        p.Start();
        // El stdin redirigido se cierra para que el proceso hijo no se quede esperando entrada.
        p.StandardInput.Close();

        Task? liveReader = null;
        if (spec.Live)
        {
            // Lectura carácter a carácter del StandardOutput con un evento por cada segmento
            // terminado en '\r' o '\n'; la salida completa se conserva en output.
            liveReader = Task.Run(async () =>
            {
                // The loop runs until ReadAsync returns 0 at end of stream, appending each chunk
                // to output under the same lock Handle uses.
                var buf = new char[256];
                var segment = new StringBuilder();
                int read;
                while ((read = await p.StandardOutput.ReadAsync(buf, 0, buf.Length)) > 0)
                {
                    lock (output)
                    {
                        output.Append(buf, 0, read);
                    }
                    for (var i = 0; i < read; i++)
                    {
                        var ch = buf[i];
                        // "\r\n" closes one segment and then an empty one that the length check
                        // drops; backspaces are discarded, not applied.
                        if (ch is '\n' or '\r')
                        {
                            var raw = segment.ToString().Replace("\0", "").Trim();
                            segment.Clear();
                            if (raw.Length > 0)
                            {
                                onLine?.Invoke(raw);
                            }
                        }
                        else if (ch != '\b')
                        {
                            segment.Append(ch);
                        }
                    }
                }

                // Text after the last line break is reported here, otherwise it would never reach
                // onLine.
                var tail = segment.ToString().Trim();
                if (tail.Length > 0)
                {
                    onLine?.Invoke(tail);
                }
            });
        }
        else
        {
            p.BeginOutputReadLine();
        }

        p.BeginErrorReadLine();

        var timedOut = false;
        var cancelled = false;
        // The timeout clock starts here, after the process has started, and either it or the
        // caller's token cancels the wait through the linked source.
        using var timeout = new CancellationTokenSource(spec.Timeout);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timeout.Token);
        try
        {
            await p.WaitForExitAsync(linked.Token);
            // Asegurar que se drenaron las líneas asíncronas pendientes.
            p.WaitForExit();
            // En Live: WhenAny limita a 3 s la espera del lector en vivo.
            if (liveReader is not null)
            {
                // If the reader is still running after the delay, the result is built from
                // whatever it has appended so far.
                await Task.WhenAny(liveReader, Task.Delay(3000, CancellationToken.None));
            }
        }
        catch (OperationCanceledException)
        {
            // The caller's token takes precedence, so if both fired the result reports Cancelled
            // rather than TimedOut; killing the tree also stops child processes, and a failing
            // Kill is ignored.
            cancelled = ct.IsCancellationRequested;
            timedOut = !cancelled;
            try { p.Kill(entireProcessTree: true); } catch { }
        }

        // Trailing whitespace, including the newline AppendLine adds to the last line, is trimmed
        // from both buffers.
        return new CommandResult
        {
            Command = spec.Tool,
            Arguments = string.Join(" ", spec.Args),
            StartTime = start,
            EndTime = DateTimeOffset.Now,
            ExitCode = p.HasExited ? p.ExitCode : -1,
            StandardOutput = output.ToString().TrimEnd(),
            StandardError = error.ToString().TrimEnd(),
            TimedOut = timedOut,
            Cancelled = cancelled,
        };
    }
}
