namespace MiviRix.Core.Repairs;

/// <summary>
/// El catálogo de reparaciones y diagnósticos de la página «Reparar», por categorías. Cada
/// entrada es una <see cref="RepairDefinition"/>: los pasos con lógica propia están en
/// <see cref="RepairSteps"/> y <see cref="DriverSources"/>; el resto es una orden de Windows
/// cuya salida interpreta <see cref="ResultInterpreter"/>.
///
/// <para>Los <see cref="RepairDefinition.Id"/> son llaves estables (el registro de acciones y los
/// arreglos del Doctor de eventos las usan): se añaden al final, no se renombran.</para>
/// </summary>
public static class RepairCatalog
{
    private static TimeSpan Min(int m) => TimeSpan.FromMinutes(m);

    /// <summary>
    /// Paso de una sola orden: sustituye <c>{0}</c> por el parámetro validado, la ejecuta con
    /// salida en vivo y la interpreta.
    /// </summary>
    private static Func<RepairContext, Task<RepairOutcome>> Command(string tool, string[] args, TimeSpan timeout,
        OutputKind output, Func<CommandResult, RepairOutcome> interpret) => async ctx =>
    {
        var spec = new CommandSpec(tool, args.Select(a => a.Replace("{0}", ctx.Parameter ?? "")).ToList(), timeout, output);
        return interpret(await ctx.RunAsync(spec));
    };

    private static string SystemDrive => Environment.GetEnvironmentVariable("SystemDrive") is { Length: > 0 } d ? d : "C:";

    /// <summary>Todas las reparaciones, en el orden en que se muestran.</summary>
    public static IReadOnlyList<RepairDefinition> All { get; } =
    [
        // ---- Archivos de Windows ----
        new()
        {
            Id = "sfc", Category = "Archivos de Windows", Name = "Comprobar archivos de Windows",
            Description = "Busca archivos del sistema dañados o cambiados y los repone con la copia buena de Windows.",
            Modifies = "Archivos protegidos de Windows (solo los dañados).", CommandText = "sfc /scannow",
            Glyph = "\uE9F5", Duration = "10-30 min",
            Run = Command("sfc", ["/scannow"], Min(90), OutputKind.Unicode, ResultInterpreter.Sfc),
        },
        new()
        {
            Id = "dism-scan", Category = "Archivos de Windows", Name = "Comprobar imagen de Windows",
            Description = "Revisa el almacén de componentes del que SFC saca las copias buenas. Solo mira: no cambia nada.",
            Modifies = "Nada: solo comprueba.", CommandText = "DISM /Online /Cleanup-Image /ScanHealth",
            Glyph = "\uE9F5", Duration = "5-15 min", IsInfo = true,
            Run = Command("dism", ["/Online", "/Cleanup-Image", "/ScanHealth"], Min(60), OutputKind.Oem, ResultInterpreter.Dism),
        },
        new()
        {
            Id = "dism-restore", Category = "Archivos de Windows", Name = "Reparar imagen de Windows",
            Description = "Descarga de Windows Update las piezas dañadas del almacén de componentes. Después conviene comprobar los archivos de Windows.",
            Modifies = "El almacén de componentes de Windows (WinSxS).", CommandText = "DISM /Online /Cleanup-Image /RestoreHealth",
            Glyph = "\uE9F5", Duration = "10-40 min", OffersRestorePoint = true,
            Run = Command("dism", ["/Online", "/Cleanup-Image", "/RestoreHealth"], Min(120), OutputKind.Oem, ResultInterpreter.Dism),
        },

        // ---- Disco ----
        new()
        {
            Id = "chkdsk-scan", Category = "Disco", Name = "Comprobar disco",
            Description = "Revisa el sistema de archivos de la unidad sin desmontarla; lo que se puede corregir en marcha se corrige.",
            Modifies = "Nada, salvo pequeñas correcciones en línea.", CommandText = "chkdsk {0} /scan",
            Glyph = "\uEDA2", Duration = "2-15 min", Parameter = RepairParameterKind.Drive, ParameterDefault = SystemDrive,
            Run = Command("chkdsk", ["{0}", "/scan"], Min(60), OutputKind.Oem, ResultInterpreter.ChkdskScan),
        },
        new()
        {
            Id = "chkdsk-boot", Category = "Disco", Name = "Reparar sistema de archivos al reiniciar",
            Description = "Marca la unidad para que Windows la compruebe y repare antes de arrancar, cuando nada la está usando.",
            Modifies = "El sistema de archivos de la unidad, en el próximo arranque.", CommandText = "fsutil dirty set {0}",
            Glyph = "\uEDA2", Duration = "1 min (y de minutos a una hora al reiniciar)", Risk = RepairRisk.Moderado,
            RequiresRestart = true, Parameter = RepairParameterKind.Drive, ParameterDefault = SystemDrive,
            Confirm = "Al reiniciar, Windows comprobará y reparará la unidad antes de arrancar. Puede tardar más de una hora en discos grandes y no hay que apagar el equipo mientras tanto. ¿Continuar?",
            Run = Command("fsutil", ["dirty", "set", "{0}"], Min(1), OutputKind.Oem, ResultInterpreter.NeedsRestart),
        },
        new()
        {
            Id = "defrag", Category = "Disco", Name = "Optimizar unidad",
            Description = "Desfragmenta los discos duros y manda TRIM a los SSD, lo mismo que hace Windows cada semana.",
            Modifies = "La colocación de los archivos en el disco.", CommandText = "defrag {0} /O /U /V",
            Glyph = "\uEDA2", Duration = "1-30 min", Parameter = RepairParameterKind.Drive, ParameterDefault = SystemDrive,
            Run = Command("defrag", ["{0}", "/O", "/U", "/V"], Min(120), OutputKind.Oem, ResultInterpreter.Default),
        },

        // ---- Memoria RAM ----
        new()
        {
            Id = "memory-test", Category = "Memoria RAM", Name = "Diagnóstico de memoria de Windows",
            Description = "Abre el Diagnóstico de memoria de Windows, que prueba la RAM al reiniciar, fuera de Windows.",
            Modifies = "Nada: la prueba se hace en el próximo arranque.", CommandText = "mdsched",
            Glyph = "\uEEA0", Duration = "10-30 min al reiniciar", RequiresRestart = true,
            Run = Command("mdsched", [], Min(10), OutputKind.Oem, r => r.ExitCode == 0
                ? new RepairOutcome(RepairStatus.Correcto, "Elige en la ventana de Windows cuándo reiniciar. Al volver, consulta «Resultado del diagnóstico de memoria».", "", true)
                : ResultInterpreter.Default(r)),
        },
        new()
        {
            Id = "memory-result", Category = "Memoria RAM", Name = "Resultado del diagnóstico de memoria",
            Description = "Lee en el registro de Windows el resultado del último Diagnóstico de memoria.",
            Modifies = "Nada: solo lee.", CommandText = "Registro System · MemoryDiagnostics-Results",
            Glyph = "\uEEA0", Duration = "unos segundos", IsInfo = true, RequiresAdmin = false,
            Run = RepairSteps.MemoryResultAsync,
        },

        // ---- Reparar red ----
        new()
        {
            Id = "dns-flush", Category = "Reparar red", Name = "Vaciar la caché DNS",
            Description = "Olvida las direcciones de webs guardadas: arregla páginas que no cargan tras un cambio de red o de DNS.",
            Modifies = "La caché DNS de Windows.", CommandText = "ipconfig /flushdns",
            Glyph = "\uE968", Duration = "unos segundos", RequiresAdmin = false,
            Run = Command("ipconfig", ["/flushdns"], Min(1), OutputKind.Oem, ResultInterpreter.Default),
        },
        new()
        {
            Id = "ip-renew", Category = "Reparar red", Name = "Renovar la IP",
            Description = "Suelta la dirección IP y pide una nueva al router.",
            Modifies = "La dirección IP de los adaptadores.", CommandText = "ipconfig /release · ipconfig /renew",
            Glyph = "\uE968", Duration = "10-30 s", CutsNetwork = true,
            Run = RepairSteps.RenewIpAsync,
        },
        new()
        {
            Id = "winsock", Category = "Reparar red", Name = "Restablecer Winsock",
            Description = "Devuelve a su estado original el catálogo de red de Windows, que algunos antivirus y VPN dejan roto.",
            Modifies = "El catálogo Winsock.", CommandText = "netsh winsock reset",
            Glyph = "\uE968", Duration = "unos segundos", RequiresRestart = true,
            Run = Command("netsh", ["winsock", "reset"], Min(2), OutputKind.Oem, ResultInterpreter.NeedsRestart),
        },
        new()
        {
            Id = "network-reset", Category = "Reparar red", Name = "Restablecer la red por completo",
            Description = "DNS, IP, Winsock y TCP/IP de una vez: lo que se hace cuando no hay internet y no se sabe por qué.",
            Modifies = "DNS, IP, Winsock y la pila TCP/IP.", CommandText = "ipconfig /flushdns /release /renew · netsh winsock reset · netsh int ip reset",
            Glyph = "\uE968", Duration = "1 min", Risk = RepairRisk.Moderado, RequiresRestart = true, CutsNetwork = true,
            OffersRestorePoint = true,
            Run = RepairSteps.NetworkFullAsync,
        },

        // ---- Información de red ----
        new()
        {
            Id = "ipconfig", Category = "Información de red", Name = "Configuración de red",
            Description = "Adaptadores, IP, puerta de enlace, DNS y DHCP.",
            Modifies = "Nada: solo lee.", CommandText = "ipconfig /all",
            Glyph = "\uE946", Duration = "unos segundos", IsInfo = true, RequiresAdmin = false,
            Run = Command("ipconfig", ["/all"], Min(1), OutputKind.Oem, ResultInterpreter.Info),
        },
        new()
        {
            Id = "ping", Category = "Información de red", Name = "Ping",
            Description = "Comprueba si un equipo o una web responde y si se pierden paquetes.",
            Modifies = "Nada: solo prueba.", CommandText = "ping -n 10 {0}",
            Glyph = "\uE946", Duration = "10 s", IsInfo = true, RequiresAdmin = false,
            Parameter = RepairParameterKind.Host, ParameterDefault = "8.8.8.8",
            Run = Command("ping", ["-n", "10", "{0}"], Min(1), OutputKind.Oem, ResultInterpreter.Ping),
        },
        new()
        {
            Id = "tracert", Category = "Información de red", Name = "Trazar ruta",
            Description = "Cada salto entre este equipo y el destino: dónde se corta o se hace lenta la conexión.",
            Modifies = "Nada: solo prueba.", CommandText = "tracert -d {0}",
            Glyph = "\uE946", Duration = "30 s - 2 min", IsInfo = true, RequiresAdmin = false,
            Parameter = RepairParameterKind.Host, ParameterDefault = "8.8.8.8",
            Run = Command("tracert", ["-d", "{0}"], Min(5), OutputKind.Oem, ResultInterpreter.Info),
        },
        new()
        {
            Id = "nslookup", Category = "Información de red", Name = "Consultar DNS",
            Description = "Qué dirección IP devuelve el DNS para un nombre, y qué servidor DNS contesta.",
            Modifies = "Nada: solo consulta.", CommandText = "nslookup {0}",
            Glyph = "\uE946", Duration = "unos segundos", IsInfo = true, RequiresAdmin = false,
            Parameter = RepairParameterKind.Host, ParameterDefault = "google.com",
            Run = Command("nslookup", ["{0}"], Min(1), OutputKind.Oem, ResultInterpreter.Info),
        },
        new()
        {
            Id = "netstat", Category = "Información de red", Name = "Conexiones abiertas",
            Description = "Las conexiones de red activas y el proceso (PID) de cada una.",
            Modifies = "Nada: solo lee.", CommandText = "netstat -ano",
            Glyph = "\uE946", Duration = "unos segundos", IsInfo = true, RequiresAdmin = false,
            Run = Command("netstat", ["-ano"], Min(2), OutputKind.Oem, ResultInterpreter.Info),
        },
        new()
        {
            Id = "arp", Category = "Información de red", Name = "Equipos vistos en la red local",
            Description = "Las direcciones IP y MAC que este equipo ha visto en la red local.",
            Modifies = "Nada: solo lee.", CommandText = "arp -a",
            Glyph = "\uE946", Duration = "unos segundos", IsInfo = true, RequiresAdmin = false,
            Run = Command("arp", ["-a"], Min(1), OutputKind.Oem, ResultInterpreter.Info),
        },
        new()
        {
            Id = "route", Category = "Información de red", Name = "Tabla de rutas",
            Description = "Por dónde sale el tráfico de red (útil con VPN o varias tarjetas).",
            Modifies = "Nada: solo lee.", CommandText = "route print",
            Glyph = "\uE946", Duration = "unos segundos", IsInfo = true, RequiresAdmin = false,
            Run = Command("route", ["print"], Min(1), OutputKind.Oem, ResultInterpreter.Info),
        },

        // ---- Windows Update ----
        new()
        {
            Id = "wu-reset", Category = "Windows Update", Name = "Reiniciar Windows Update desde cero",
            Description = "Para sus servicios, aparta las carpetas SoftwareDistribution y catroot2 y los arranca de nuevo: arregla búsquedas e instalaciones que se atascan.",
            Modifies = "Servicios de Windows Update y sus carpetas de descarga.", CommandText = "net stop wuauserv bits cryptsvc msiserver · ren SoftwareDistribution, catroot2 · net start",
            Glyph = "\uE895", Duration = "1-3 min", Risk = RepairRisk.Moderado, OffersRestorePoint = true,
            Run = RepairSteps.WindowsUpdateAsync,
        },

        // ---- Impresión ----
        new()
        {
            Id = "print-queue", Category = "Impresión", Name = "Vaciar la cola de impresión",
            Description = "Borra los trabajos atascados y reinicia el servicio de impresión.",
            Modifies = "Los trabajos pendientes de todas las impresoras.", CommandText = "net stop spooler · del spool\\PRINTERS · net start spooler",
            Glyph = "\uE749", Duration = "unos segundos",
            Run = RepairSteps.PrintQueueAsync,
        },

        // ---- USB ----
        new()
        {
            Id = "usb-list", Category = "USB", Name = "Comprobar USB",
            Description = "Lista los dispositivos USB conectados y cuáles da Windows por erróneos.",
            Modifies = "Nada: solo lee.", CommandText = "Win32_PnPEntity (USB)",
            Glyph = "\uE88E", Duration = "unos segundos", IsInfo = true, RequiresAdmin = false,
            Run = RepairSteps.UsbListAsync,
        },
        new()
        {
            Id = "usb-restart", Category = "USB", Name = "Reiniciar dispositivo USB",
            Description = "Desconecta y vuelve a conectar por software el dispositivo USB elegido.",
            Modifies = "El dispositivo elegido (unos segundos sin funcionar).", CommandText = "pnputil /restart-device \"{0}\"",
            Glyph = "\uE88E", Duration = "unos segundos", Parameter = RepairParameterKind.UsbDevice,
            Run = Command("pnputil", ["/restart-device", "{0}"], Min(1), OutputKind.Oem, ResultInterpreter.Default),
        },
        new()
        {
            Id = "usb-ghosts", Category = "USB", Name = "Quitar dispositivos USB fantasma",
            Description = "Quita los USB que Windows recuerda pero ya no están conectados; si vuelven, se instalan de nuevo.",
            Modifies = "Dispositivos USB desconectados del Administrador de dispositivos.", CommandText = "pnputil /enum-devices /disconnected · pnputil /remove-device",
            Glyph = "\uE88E", Duration = "10 s - 1 min",
            Run = RepairSteps.UsbGhostsAsync,
        },
        new()
        {
            Id = "usb-controllers", Category = "USB", Name = "Reiniciar controladoras USB",
            Description = "Reinicia las controladoras USB del equipo: todos los puertos a la vez.",
            Modifies = "Todas las controladoras USB (unos segundos sin USB).", CommandText = "pnputil /restart-device (controladoras USB)",
            Glyph = "\uE88E", Duration = "10-30 s", Risk = RepairRisk.Moderado,
            Confirm = "El ratón, el teclado y los discos USB dejarán de funcionar unos segundos. Cierra antes lo que esté copiando a un USB. ¿Continuar?",
            Run = RepairSteps.UsbControllersAsync,
        },

        // ---- Arranque ----
        new()
        {
            Id = "boot-info", Category = "Arranque", Name = "Configuración de arranque",
            Description = "Las entradas del gestor de arranque de Windows.",
            Modifies = "Nada: solo lee.", CommandText = "bcdedit /enum",
            Glyph = "\uE7E8", Duration = "unos segundos", IsInfo = true,
            Run = Command("bcdedit", ["/enum"], Min(1), OutputKind.Oem, ResultInterpreter.Info),
        },
        new()
        {
            Id = "winre-info", Category = "Arranque", Name = "Estado del entorno de recuperación",
            Description = "Si el entorno de recuperación de Windows (WinRE) está activado y dónde está.",
            Modifies = "Nada: solo lee.", CommandText = "reagentc /info",
            Glyph = "\uE7E8", Duration = "unos segundos", IsInfo = true,
            Run = Command("reagentc", ["/info"], Min(1), OutputKind.Oem, ResultInterpreter.Info),
        },
        new()
        {
            Id = "winre-enable", Category = "Arranque", Name = "Activar el entorno de recuperación",
            Description = "Activa WinRE, lo que permite reparar Windows o restaurarlo cuando no arranca.",
            Modifies = "La configuración de WinRE.", CommandText = "reagentc /enable",
            Glyph = "\uE7E8", Duration = "unos segundos",
            Run = Command("reagentc", ["/enable"], Min(2), OutputKind.Oem, ResultInterpreter.Default),
        },
        new()
        {
            Id = "fast-startup-off", Category = "Arranque", Name = "Desactivar el inicio rápido",
            Description = "Quita la hibernación y el inicio rápido: apagar pasa a ser un apagado completo, lo que evita fallos de drivers que se arrastran de un encendido a otro.",
            Modifies = "Hibernación e inicio rápido (y libera el archivo hiberfil.sys).", CommandText = "powercfg /h off",
            Glyph = "\uE7E8", Duration = "unos segundos",
            Run = Command("powercfg", ["/h", "off"], Min(1), OutputKind.Oem, ResultInterpreter.Default),
        },
        new()
        {
            Id = "bcdboot", Category = "Arranque", Name = "Reconstruir archivos de arranque",
            Description = "Vuelve a copiar los archivos de arranque de Windows a la partición del sistema y rehace su configuración.",
            Modifies = "La partición de arranque y el almacén BCD.", CommandText = "bcdboot %SystemRoot%",
            Glyph = "\uE7E8", Duration = "unos segundos", Risk = RepairRisk.Avanzado, OffersRestorePoint = true,
            Confirm = "Se rehacen los archivos de arranque de Windows. Si el equipo tiene otro sistema instalado, su entrada puede desaparecer del menú de arranque. ¿Continuar?",
            Run = async ctx => ResultInterpreter.Default(await ctx.RunAsync(new CommandSpec("bcdboot",
                [Environment.GetFolderPath(Environment.SpecialFolder.Windows)], Min(2), OutputKind.Oem))),
        },

        // ---- Drivers ----
        new()
        {
            Id = "driver-backup", Category = "Drivers", Name = "Copia de los drivers",
            Description = "Exporta todos los drivers de terceros a una carpeta, para reinstalarlos tras formatear.",
            Modifies = "Nada del sistema: solo copia a la carpeta elegida.", CommandText = "dism /online /export-driver /destination:\"{0}\"",
            Glyph = "\uE7BA", Duration = "1-5 min", Parameter = RepairParameterKind.Folder,
            Run = RepairSteps.DriverBackupAsync,
        },
        new()
        {
            Id = "driver-problems", Category = "Drivers", Name = "Dispositivos con problemas",
            Description = "Los dispositivos que Windows marca con un problema, con el código de cada uno.",
            Modifies = "Nada: solo lee.", CommandText = "pnputil /enum-devices /problem",
            Glyph = "\uE7BA", Duration = "unos segundos", IsInfo = true, RequiresAdmin = false,
            Run = Command("pnputil", ["/enum-devices", "/problem"], Min(1), OutputKind.Oem, ResultInterpreter.Info),
        },
        new()
        {
            Id = "wu-drivers", Category = "Drivers", Name = "Drivers de Windows Update",
            Description = "Abre las actualizaciones opcionales de Windows Update, donde están los drivers verificados por Microsoft.",
            Modifies = "Nada: abre Configuración.", CommandText = "ms-settings:windowsupdate-optionalupdates",
            Glyph = "\uE7BA", Duration = "unos segundos", IsInfo = true, RequiresAdmin = false,
            Run = DriverSources.OpenWindowsUpdateDriversAsync,
        },
        new()
        {
            Id = "maker-drivers", Category = "Drivers", Name = "Web de drivers del fabricante",
            Description = "Abre la web oficial de soporte de la marca del equipo.",
            Modifies = "Nada: abre el navegador.", CommandText = "Web de soporte del fabricante",
            Glyph = "\uE7BA", Duration = "unos segundos", IsInfo = true, RequiresAdmin = false,
            Run = DriverSources.OpenComputerMakerAsync,
        },
        new()
        {
            Id = "gpu-drivers", Category = "Drivers", Name = "Web de drivers de la gráfica",
            Description = "Abre la web oficial de drivers de la tarjeta gráfica (NVIDIA, AMD o Intel).",
            Modifies = "Nada: abre el navegador.", CommandText = "Web de drivers de NVIDIA / AMD / Intel",
            Glyph = "\uE7BA", Duration = "unos segundos", IsInfo = true, RequiresAdmin = false,
            Run = DriverSources.OpenGpuMakerAsync,
        },

        // ---- Seguridad ----
        new()
        {
            Id = "restore-point", Category = "Seguridad", Name = "Crear punto de restauración",
            Description = "Guarda el estado de Windows para poder volver atrás si algo sale mal.",
            Modifies = "Crea un punto de restauración.", CommandText = "Checkpoint-Computer",
            Glyph = "\uE83D", Duration = "30 s - 2 min",
            Run = RepairSteps.RestorePointAsync,
        },
        new()
        {
            Id = "defender-update", Category = "Seguridad", Name = "Actualizar Microsoft Defender",
            Description = "Descarga las últimas firmas de virus de Microsoft Defender.",
            Modifies = "Las firmas de Defender.", CommandText = "MpCmdRun -SignatureUpdate",
            Glyph = "\uE83D", Duration = "1-3 min",
            Run = Command("mpcmdrun", ["-SignatureUpdate"], Min(10), OutputKind.Oem, ResultInterpreter.Default),
        },
        new()
        {
            Id = "defender-scan", Category = "Seguridad", Name = "Análisis rápido de Microsoft Defender",
            Description = "Analiza con Defender los sitios donde suele esconderse el malware.",
            Modifies = "Pone en cuarentena lo que encuentre.", CommandText = "MpCmdRun -Scan -ScanType 1",
            Glyph = "\uE83D", Duration = "5-15 min",
            Run = Command("mpcmdrun", ["-Scan", "-ScanType", "1"], Min(60), OutputKind.Oem, r => r.ExitCode == 2
                ? new RepairOutcome(RepairStatus.Critico, "Defender ha encontrado amenazas: revisa Seguridad de Windows > Protección contra virus.", $"MpCmdRun · código {r.ExitCode}")
                : ResultInterpreter.Default(r)),
        },
    ];

    /// <summary>Las categorías, en el orden del catálogo.</summary>
    public static IReadOnlyList<string> Categories { get; } = All.Select(d => d.Category).Distinct().ToList();

    /// <summary>La reparación con ese identificador, o null.</summary>
    public static RepairDefinition? Find(string id) => All.FirstOrDefault(d => d.Id == id);
}
