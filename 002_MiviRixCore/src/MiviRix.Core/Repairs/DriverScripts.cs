/*
 * Builds and runs the PowerShell scripts that act on drivers, one device type at a time. Each
 * script is a record whose builder lambda takes the chosen group and returns PowerShell text. That
 * text starts with the shared prologue, and most scripts insert the group's filter into a
 * Get-PnpDevice pipeline. RunAsync builds the script text and checks elevation when the script
 * asks for it. It then runs powershell with that text as a command, streams lines to the caller,
 * logs the script with its output, and reduces the result to a success flag plus a message.
 */
using MiviRix.Core.Hardware;

namespace MiviRix.Core.Repairs;

/// <summary>
/// Un tipo de dispositivo que el técnico elige en el grupo; cada script trabaja solo sobre ese tipo.
/// El filtro es una expresión fija de PowerShell.
/// </summary>
public sealed record DriverScriptGroup(string Key, string Name, string Glyph, string Filter, string Description);

/// <summary>
/// Scripts de PowerShell para operar sobre drivers. Un fallo en un paso no detiene los demás.
/// </summary>
public static class DriverScripts
{
    /// <summary>Prólogo: acentos correctos en la salida y seguir aunque un paso falle.</summary>
    private const string Head =
        "# Preparación: acentos correctos en el resultado y seguir aunque un paso falle\n" +
        "[Console]::OutputEncoding = [Text.Encoding]::UTF8\n" +
        "$ErrorActionPreference = 'Continue'\n";

    /// <summary>
    /// Script text comes only from the script's Build with the chosen group. The same text is what
    /// RunAsync executes and logs, so previewing it shows exactly what will run.
    /// </summary>
    public static string Text(DriverScript s, DriverScriptGroup g) => s.Build(g);

    /// <summary>
    /// onLine receives output lines while the process runs and may be null. The returned tuple is
    /// the final verdict: Ok plus the trimmed full output or a short fallback message.
    /// </summary>
    public static async Task<(bool Ok, string Salida)> RunAsync(
        DriverScript s, DriverScriptGroup g, Action<string>? onLine, CancellationToken ct)
    {
        // Scripts that need admin rights are refused before anything starts when the process is
        // not elevated. The caller gets false and an instruction to reopen as administrator, and
        // nothing is logged.
        if (s.NeedsAdmin && !ActionLog.IsElevated)
            return (false, "Este script necesita permisos: cierra MiviRix y abrelo con clic derecho > Ejecutar como administrador.");

        // The text is built once and reused for both execution and the log entry, so the log
        // records exactly the command that ran.
        string script = Text(s, g);
        // Passing the script through -Command avoids writing a temporary file. -NoProfile keeps
        // user profiles from altering the session, and -NonInteractive stops prompts from
        // blocking. The run is capped at five minutes, and output is read as UTF-8 to match the
        // encoding the prologue sets on the console.
        var r = await CommandRunner.RunAsync(
            new CommandSpec("powershell",
                ["-NoProfile", "-NonInteractive", "-ExecutionPolicy", "Bypass", "-Command", script],
                TimeSpan.FromMinutes(5), OutputKind.Utf8),
            onLine, ct);

        // Trimming drops the leading and trailing blank lines that Format-Table and Out-String
        // add. An output made only of whitespace therefore counts as empty below.
        string salida = r.Output.Trim();
        // The log keeps the full script but cuts the output to its first 8000 characters. A
        // 12000-character listing is stored as characters 0 to 7999.
        ActionLog.Note($"Script de drivers: {s.Name} · {g.Name} · código {r.ExitCode}\n{script}\n--- Salida ---\n{(salida.Length > 8000 ? salida[..8000] : salida)}");
        // Success requires exit code 0 and no timeout. When output is empty, the message is
        // "Hecho." for code 0, otherwise "Código N". For example, exit code 1 with no output gives
        // (false, "Código 1"). A timed-out run that printed text returns false with that partial
        // text.
        return (r.ExitCode == 0 && !r.TimedOut, salida.Length > 0 ? salida : (r.ExitCode == 0 ? "Hecho." : $"Código {r.ExitCode}"));
    }

    /// <summary>Los tipos de dispositivo que se ofrecen. El filtro se usa tal cual en los scripts.</summary>
    public static IReadOnlyList<DriverScriptGroup> Groups { get; } =
    [
        new("audio", "Sonido", "\uE767",
            "($_.Class -in 'MEDIA','AudioEndpoint') -or ($_.FriendlyName -match 'Intel.*Sound|High Definition DSP|Smart Sound')",
            "Tarjetas de sonido (Realtek, Intel Smart Sound, High Definition Audio...) y sus salidas de audio."),
        new("touchpad", "Touchpad e I2C", "\uEFA5",
            "$_.FriendlyName -match 'Touchpad|TouchPad|I2C|Precisión|Synaptics|ELAN|tactil|táctil'",
            "Touchpad del portátil y el bus I2C del que depende (si el touchpad no responde, suele ser esto)."),
        new("net", "Wi-Fi y red", "\uE839",
            "($_.Class -eq 'Net') -and ($_.InstanceId -notmatch '^(ROOT|SWD)\\\\')",
            "Tarjetas Wi-Fi y de cable (sin los adaptadores virtuales)."),
        new("bluetooth", "Bluetooth", "\uE702", "$_.Class -eq 'Bluetooth'", "Adaptador Bluetooth y sus servicios."),
        new("camera", "Cámara", "\uE722", "$_.Class -in 'Camera','Image'", "Webcam integrada o USB."),
        new("usb", "Controladoras USB", "\uE88E",
            "($_.Class -eq 'USB') -and ($_.FriendlyName -match 'Controller|Controladora|Hub|Concentrador')",
            "Controladoras y concentradores USB. Al reiniciarlos, el teclado y el ratón USB dejan de ir unos segundos."),
        new("display", "Gráfica", "\uE7F4", "$_.Class -eq 'Display'",
            "Tarjeta gráfica. Al reiniciarla la pantalla se queda en negro unos segundos.")
    ];

    /// <summary>
    /// Each entry gives a key, label, explanation, effect, risk level and admin flag, then the
    /// builder lambda, with a confirmation prompt on the disruptive ones. Builders written as _
    /// ignore the group and always produce the same text. The "example" builder also ignores the
    /// filter and uses its own fixed pattern. In the interpolated builders, doubled braces become
    /// literal PowerShell braces. The "net" group therefore yields Where-Object { ($_.Class -eq
    /// 'Net') -and ($_.InstanceId -notmatch '^(ROOT|SWD)\\') }, where the doubled backslash is the
    /// regex for one literal backslash. "ghosts" wraps the filter in parentheses. Without them, the
    /// audio filter's -or would bind outside the Unknown check and also select connected devices.
    /// </summary>
    public static IReadOnlyList<DriverScript> Scripts { get; } =
    [
        new(
            Key: "example",
            Name: "Listar sonido, touchpad e I2C (comprobación rápida)",
            Explanation: "Muestra el estado de los dispositivos de sonido Intel/Realtek, DSP, touchpad e I2C. " +
                         "Es lo primero que se mira cuando no hay sonido o el touchpad no responde.",
            Effect: "Nada: solo lee.",
            Risk: RepairRisk.Seguro,
            NeedsAdmin: false,
            g => Head +
                 "# Lista todos los dispositivos de Windows (Get-PnpDevice)...\n" +
                 "Get-PnpDevice |\n" +
                 "  # ...se queda solo con los de sonido Intel, DSP, Realtek, touchpad o bus I2C...\n" +
                 "  Where-Object { $_.FriendlyName -match 'Intel.*Sound|High Definition DSP|Realtek|Touchpad|I2C' } |\n" +
                 "  # ...y muestra su estado (OK = funciona, Error = falla, Unknown = desconectado), tipo y nombre\n" +
                 "  Format-Table Status,Class,FriendlyName -AutoSize | Out-String -Width 200"),

        new(
            Key: "list",
            Name: "Listar los dispositivos del tipo elegido",
            Explanation: "Muestra cada dispositivo del tipo elegido con su estado y su identificador.",
            Effect: "Nada: solo lee.",
            Risk: RepairRisk.Seguro,
            NeedsAdmin: false,
            g => Head +
                 $"# 1) Lista los dispositivos de: {g.Name}\n" +
                 $"$dev = Get-PnpDevice | Where-Object {{ {g.Filter} }}\n" +
                 "# 2) Estado (OK / Error / Unknown = desconectado), tipo, nombre e identificador\n" +
                 "if ($dev) { $dev | Format-Table Status,Class,FriendlyName,InstanceId -AutoSize | Out-String -Width 250 }\n" +
                 "else { 'Este equipo no tiene dispositivos de este tipo.' }"),

        new(
            Key: "errors",
            Name: "Ver todos los dispositivos con error",
            Explanation: "Lista cualquier dispositivo conectado que no funcione bien, sea del tipo que sea.",
            Effect: "Nada: solo lee.",
            Risk: RepairRisk.Seguro,
            NeedsAdmin: false,
            _ => Head +
                 "# 1) Solo los dispositivos conectados ahora (-PresentOnly)\n" +
                 "# 2) Se queda con los que NO están en estado OK\n" +
                 "$mal = Get-PnpDevice -PresentOnly | Where-Object { $_.Status -ne 'OK' }\n" +
                 "if ($mal) { $mal | Format-Table Status,Class,FriendlyName,InstanceId -AutoSize | Out-String -Width 250 }\n" +
                 "else { 'Todos los dispositivos conectados funcionan (estado OK).' }"),

        new(
            Key: "restart",
            Name: "Reiniciar (desactivar y volver a activar)",
            Explanation: "Apaga y vuelve a encender cada dispositivo del tipo elegido, como desenchufarlo y enchufarlo. " +
                         "Arregla muchos cuelgues de sonido, Wi-Fi o touchpad sin reiniciar el PC.",
            Effect: "El dispositivo deja de funcionar unos segundos.",
            Risk: RepairRisk.Moderado,
            NeedsAdmin: true,
            g => Head +
                 $"# 1) Busca los dispositivos conectados de: {g.Name}\n" +
                 $"$dev = Get-PnpDevice -PresentOnly | Where-Object {{ {g.Filter} }}\n" +
                 "foreach ($d in $dev) {\n" +
                 "  \"Reiniciando: $($d.FriendlyName)\"\n" +
                 "  # 2) Lo desactiva (como desenchufarlo)\n" +
                 "  Disable-PnpDevice -InstanceId $d.InstanceId -Confirm:$false\n" +
                 "  Start-Sleep -Seconds 2\n" +
                 "  # 3) Lo vuelve a activar: Windows carga otra vez su driver\n" +
                 "  Enable-PnpDevice -InstanceId $d.InstanceId -Confirm:$false\n" +
                 "}\n" +
                 "# 4) Muestra como han quedado\n" +
                 $"Get-PnpDevice -PresentOnly | Where-Object {{ {g.Filter} }} | Format-Table Status,FriendlyName -AutoSize | Out-String -Width 200",
            Confirm: "Los dispositivos de este tipo dejaran de funcionar unos segundos. ¿Continuar?"),

        new(
            Key: "remove",
            Name: "Quitar (desinstalar) el dispositivo",
            Explanation: "Desinstala los dispositivos del tipo elegido. El driver se queda guardado en Windows: no se borra. " +
                         "Vuelven al reiniciar o al pulsar Reinstalar / Buscar cambios de hardware.",
            Effect: "Los dispositivos desaparecen hasta reiniciar o buscar cambios de hardware.",
            Risk: RepairRisk.Moderado,
            NeedsAdmin: true,
            g => Head +
                 $"# 1) Busca los dispositivos conectados de: {g.Name}\n" +
                 $"$dev = Get-PnpDevice -PresentOnly | Where-Object {{ {g.Filter} }}\n" +
                 "# 2) Muestra cuales se van a quitar\n" +
                 "$dev | Format-Table Status,FriendlyName -AutoSize | Out-String -Width 200\n" +
                 "foreach ($d in $dev) {\n" +
                 "  # 3) Los desinstala uno a uno (pnputil /remove-device). El paquete del driver NO se borra\n" +
                 "  pnputil /remove-device \"$($d.InstanceId)\"\n" +
                 "}\n" +
                 "'Hecho. Para que vuelvan: reinicia el equipo o usa Reinstalar / Buscar cambios de hardware.'",
            Confirm: "Los dispositivos de este tipo se desinstalaran y no funcionaran hasta reiniciar o buscar cambios de hardware. " +
                     "Si es el touchpad o el USB, ten a mano otro ratón. ¿Continuar?"),

        new(
            Key: "reinstall",
            Name: "Reinstalar (quitar y volver a instalar)",
            Explanation: "Quita los dispositivos del tipo elegido y hace que Windows los detecte e instale de nuevo con su driver. " +
                         "Es la reparación más eficaz para drivers danados.",
            Effect: "Los dispositivos dejan de funcionar unos segundos mientras se reinstalan.",
            Risk: RepairRisk.Moderado,
            NeedsAdmin: true,
            g => Head +
                 $"# 1) Busca los dispositivos conectados de: {g.Name}\n" +
                 $"$dev = Get-PnpDevice -PresentOnly | Where-Object {{ {g.Filter} }}\n" +
                 "foreach ($d in $dev) {\n" +
                 "  \"Quitando: $($d.FriendlyName)\"\n" +
                 "  # 2) Desinstala el dispositivo (el driver sigue guardado en Windows)\n" +
                 "  pnputil /remove-device \"$($d.InstanceId)\" | Out-Null\n" +
                 "}\n" +
                 "# 3) Busca cambios de hardware: Windows los vuelve a detectar e instalar con su driver\n" +
                 "pnputil /scan-devices\n" +
                 "Start-Sleep -Seconds 5\n" +
                 "# 4) Muestra como han quedado (OK = reinstalado y funcionando)\n" +
                 $"Get-PnpDevice -PresentOnly | Where-Object {{ {g.Filter} }} | Format-Table Status,FriendlyName -AutoSize | Out-String -Width 200",
            Confirm: "Los dispositivos de este tipo se quitaran y se volveran a instalar. Dejaran de funcionar unos segundos. ¿Continuar?"),

        new(
            Key: "ghosts",
            Name: "Quitar dispositivos fantasma",
            Explanation: "Elimina los restos de dispositivos de este tipo que ya no están conectados (drivers viejos de un Wi-Fi o auriculares antiguos). " +
                         "Evitan conflictos y duplicados.",
            Effect: "Solo quita entradas de dispositivos que no están conectados.",
            Risk: RepairRisk.Seguro,
            NeedsAdmin: true,
            g => Head +
                 "# 1) Dispositivos de: " + g.Name + " que Windows recuerda pero NO están conectados (estado Unknown)\n" +
                 $"$fantasmas = Get-PnpDevice | Where-Object {{ $_.Status -eq 'Unknown' -and ({g.Filter}) }}\n" +
                 "if (-not $fantasmas) { 'No hay dispositivos fantasma de este tipo.'; return }\n" +
                 "foreach ($d in $fantasmas) {\n" +
                 "  \"Quitando resto de: $($d.FriendlyName)\"\n" +
                 "  # 2) Borra la entrada del dispositivo desconectado\n" +
                 "  pnputil /remove-device \"$($d.InstanceId)\" | Out-Null\n" +
                 "}\n'Hecho.'"),

        new(
            Key: "audiosvc",
            Name: "Reiniciar los servicios de audio",
            Explanation: "Reinicia los dos servicios de sonido de Windows. Arregla cuando no hay sonido o aparece 'No hay ningún dispositivo de salida' sin tocar los drivers.",
            Effect: "El sonido se corta un segundo.",
            Risk: RepairRisk.Seguro,
            NeedsAdmin: true,
            _ => Head +
                 "# 1) Reinicia el creador de puntos de conexión de audio y el servicio de audio de Windows\n" +
                 "Restart-Service -Name AudioEndpointBuilder -Force\n" +
                 "# 2) (Audiosrv depende del anterior: se asegura de que vuelva a arrancar)\n" +
                 "Start-Service -Name Audiosrv\n" +
                 "# 3) Muestra que ambos están en marcha (Running)\n" +
                 "Get-Service AudioEndpointBuilder,Audiosrv | Format-Table Status,Name,DisplayName -AutoSize | Out-String -Width 200",
            true),

        new(
            Key: "packages",
            Name: "Ver los drivers instalados de terceros",
            Explanation: "Lista los paquetes de drivers que no son de Microsoft (nombre oemXX.inf, fabricante, versión y fecha). " +
                         "Útil para ver si hay drivers duplicados o muy antiguos.",
            Effect: "Nada: solo lee.",
            Risk: RepairRisk.Seguro,
            NeedsAdmin: true,
            _ => Head +
                 "# 1) Pide a Windows la lista de paquetes de drivers anadidos (no los que trae Windows)\n" +
                 "Get-WindowsDriver -Online |\n" +
                 "  # 2) Ordenados por fabricante\n" +
                 "  Sort-Object ProviderName |\n" +
                 "  Format-Table Driver,ProviderName,ClassName,Version,Date -AutoSize | Out-String -Width 250"),
    ];
}
