namespace MiviRix.Core.Maintenance;

/// <summary>
/// Un programa del pack de MiviRix: su identificador en winget, nombre, categoría, para qué
/// sirve y el dominio de su web (de ahí el icono y el enlace). <see cref="Source"/> es el origen
/// de winget: «winget» (el catálogo de la comunidad) o «msstore» (Microsoft Store).
/// </summary>
public sealed record WingetApp(string Id, string Name, string Category, string Explanation, string Domain,
    string Source = "winget")
{
    /// <summary>Va en la instalación habitual de un equipo recién formateado.</summary>
    public bool Recommended { get; init; }

    /// <summary>Solo existe en 64 bits: no se ofrece en un Windows de 32.</summary>
    public bool Only64 { get; init; }

    /// <summary>Lo que hay que saber antes de instalarlo (vacío si nada).</summary>
    public string Note { get; init; } = "";
}

/// <summary>Un perfil de instalación: el juego de programas de un tipo de equipo.</summary>
public sealed record WingetProfile(string Name, string Desc, IReadOnlyList<string> Ids);

public static partial class WingetManager
{
    private static WingetApp App(string id, string name, string category, string explanation, string domain,
        bool recommended = false, bool only64 = false, string note = "", string source = "winget") =>
        new(id, name, category, explanation, domain, source) { Recommended = recommended, Only64 = only64, Note = note };

    /// <summary>
    /// El pack: programas de confianza, cada uno desde el catálogo oficial de Microsoft (winget)
    /// y sin barras ni programas de regalo. Incluye las herramientas de drivers de las marcas,
    /// que usa la página de Drivers.
    /// </summary>
    public static IReadOnlyList<WingetApp> Pack { get; } =
    [
        // Navegadores
        App("Google.Chrome", "Google Chrome", "Navegadores", "El navegador más usado, rápido y con sincronización de la cuenta de Google.", "google.com", recommended: true),
        App("Mozilla.Firefox", "Mozilla Firefox", "Navegadores", "Navegador libre que cuida la privacidad.", "mozilla.org", recommended: true),
        App("Brave.Brave", "Brave", "Navegadores", "Navegador con bloqueo de anuncios y rastreadores de serie.", "brave.com"),
        App("Opera.Opera", "Opera", "Navegadores", "Navegador con VPN gratuita y bloqueador de anuncios.", "opera.com"),
        App("Vivaldi.Vivaldi", "Vivaldi", "Navegadores", "Navegador muy configurable, con correo y calendario.", "vivaldi.com"),

        // Comunicación
        App("9NKSQGP7F2NH", "WhatsApp", "Comunicación", "WhatsApp en el ordenador, enlazado con el móvil.", "whatsapp.com", source: "msstore"),
        App("Telegram.TelegramDesktop", "Telegram", "Comunicación", "Mensajería con grupos grandes y envío de archivos pesados.", "telegram.org"),
        App("Zoom.Zoom", "Zoom", "Comunicación", "Videollamadas y reuniones.", "zoom.us"),
        App("Microsoft.Teams", "Microsoft Teams", "Comunicación", "Reuniones y chat de trabajo de Microsoft.", "microsoft.com"),
        App("Discord.Discord", "Discord", "Comunicación", "Chat de voz y texto para comunidades y juegos.", "discord.com"),
        App("SlackTechnologies.Slack", "Slack", "Comunicación", "Mensajería de equipos de trabajo.", "slack.com"),
        App("Mozilla.Thunderbird", "Thunderbird", "Comunicación", "Programa de correo libre, para varias cuentas a la vez.", "thunderbird.net"),

        // Oficina
        App("TheDocumentFoundation.LibreOffice", "LibreOffice", "Oficina", "Procesador de textos, hoja de cálculo y presentaciones gratis, compatible con Office.", "libreoffice.org"),
        App("ONLYOFFICE.DesktopEditors", "ONLYOFFICE", "Oficina", "Suite ofimática gratuita con el aspecto de Microsoft Office.", "onlyoffice.com"),
        App("Adobe.Acrobat.Reader.64-bit", "Adobe Acrobat Reader", "Oficina", "El lector de PDF de Adobe, con firma y formularios.", "adobe.com", recommended: true, only64: true),
        App("SumatraPDF.SumatraPDF", "SumatraPDF", "Oficina", "Lector de PDF y libros electrónicos muy ligero.", "sumatrapdfreader.org"),
        App("PDFsam.PDFsam", "PDFsam Basic", "Oficina", "Unir, separar y girar páginas de PDF.", "pdfsam.org"),
        App("Notepad++.Notepad++", "Notepad++", "Oficina", "Editor de texto avanzado.", "notepad-plus-plus.org"),
        App("Obsidian.Obsidian", "Obsidian", "Oficina", "Notas enlazadas guardadas en archivos de tu equipo.", "obsidian.md"),

        // Multimedia
        App("VideoLAN.VLC", "VLC", "Multimedia", "Reproduce cualquier vídeo o audio sin instalar códecs.", "videolan.org", recommended: true),
        App("Spotify.Spotify", "Spotify", "Multimedia", "Música y podcasts.", "spotify.com"),
        App("clsid2.mpc-hc", "MPC-HC", "Multimedia", "Reproductor de vídeo clásico y ligero.", "github.com"),
        App("CodecGuide.K-LiteCodecPack.Standard", "K-Lite Codec Pack", "Multimedia", "Códecs para que el Reproductor de Windows abra más formatos.", "codecguide.com"),
        App("IrfanSkiljan.IrfanView", "IrfanView", "Multimedia", "Visor de fotos rápido, con recorte y conversión por lotes.", "irfanview.com"),
        App("Audacity.Audacity", "Audacity", "Multimedia", "Grabar y editar audio.", "audacityteam.org"),
        App("OBSProject.OBSStudio", "OBS Studio", "Multimedia", "Grabar la pantalla y emitir en directo.", "obsproject.com", only64: true),
        App("HandBrake.HandBrake", "HandBrake", "Multimedia", "Convertir y comprimir vídeos.", "handbrake.fr", only64: true),
        App("Inkscape.Inkscape", "Inkscape", "Multimedia", "Diseño vectorial: logotipos, carteles e ilustración.", "inkscape.org"),
        App("KDE.Krita", "Krita", "Multimedia", "Pintura digital e ilustración.", "krita.org", only64: true),
        App("BlenderFoundation.Blender", "Blender", "Multimedia", "Modelado 3D, animación y edición de vídeo.", "blender.org", only64: true),

        // Utilidades
        App("7zip.7zip", "7-Zip", "Utilidades", "Abre y crea archivos comprimidos (zip, rar, 7z...).", "7-zip.org", recommended: true),
        App("RARLab.WinRAR", "WinRAR", "Utilidades", "Compresor de archivos rar y zip.", "win-rar.com", note: "Es de pago: tras la prueba sigue funcionando, pero lo pide al abrirlo."),
        App("voidtools.Everything", "Everything", "Utilidades", "Encuentra cualquier archivo del equipo al instante.", "voidtools.com"),
        App("ShareX.ShareX", "ShareX", "Utilidades", "Capturas de pantalla y grabaciones con anotaciones.", "getsharex.com"),
        App("Greenshot.Greenshot", "Greenshot", "Utilidades", "Capturas de pantalla sencillas con la tecla Imprimir pantalla.", "getgreenshot.org"),
        App("Microsoft.PowerToys", "PowerToys", "Utilidades", "Utilidades de Microsoft: ventanas, renombrar en lote, selector de color...", "microsoft.com", only64: true),
        App("AntibodySoftware.WizTree", "WizTree", "Utilidades", "Qué ocupa más en el disco, en segundos.", "diskanalyzer.com"),
        App("Rufus.Rufus", "Rufus", "Utilidades", "Crear un USB de arranque para instalar Windows.", "rufus.ie"),
        App("Ventoy.Ventoy", "Ventoy", "Utilidades", "Un USB de arranque con varias imágenes ISO a la vez.", "ventoy.net"),
        App("KeePassXCTeam.KeePassXC", "KeePassXC", "Utilidades", "Gestor de contraseñas guardado en un archivo cifrado.", "keepassxc.org"),
        App("Bitwarden.Bitwarden", "Bitwarden", "Utilidades", "Gestor de contraseñas en la nube, gratuito.", "bitwarden.com"),
        App("Google.GoogleDrive", "Google Drive", "Utilidades", "Los archivos de Google Drive en el explorador.", "google.com"),
        App("Dropbox.Dropbox", "Dropbox", "Utilidades", "Carpeta sincronizada en la nube.", "dropbox.com"),

        // Asistencia remota
        App("AnyDesk.AnyDesk", "AnyDesk", "Asistencia remota", "Para que el técnico se conecte a tu equipo cuando tú se lo permitas.", "anydesk.com", recommended: true),
        App("NanoSystems.Supremo", "Supremo", "Asistencia remota", "Asistencia remota sin instalación, con tu permiso en cada conexión.", "supremocontrol.com"),
        App("TeamViewer.TeamViewer", "TeamViewer", "Asistencia remota", "Control remoto y asistencia.", "teamviewer.com", note: "Gratis solo para uso personal: en una empresa pide licencia."),
        App("RustDesk.RustDesk", "RustDesk", "Asistencia remota", "Escritorio remoto libre.", "rustdesk.com"),

        // Diagnóstico
        App("CrystalDewWorld.CrystalDiskInfo", "CrystalDiskInfo", "Diagnóstico", "Salud SMART de discos y SSD.", "crystalmark.info"),
        App("CrystalDewWorld.CrystalDiskMark", "CrystalDiskMark", "Diagnóstico", "Velocidad de lectura y escritura de los discos.", "crystalmark.info"),
        App("CPUID.CPU-Z", "CPU-Z", "Diagnóstico", "Procesador, placa y memoria al detalle.", "cpuid.com"),
        App("CPUID.HWMonitor", "HWMonitor", "Diagnóstico", "Temperaturas, voltajes y ventiladores.", "cpuid.com"),
        App("TechPowerUp.GPU-Z", "GPU-Z", "Diagnóstico", "La tarjeta gráfica al detalle.", "techpowerup.com"),
        App("REALiX.HWiNFO", "HWiNFO", "Diagnóstico", "Informe completo del hardware y todos sus sensores.", "hwinfo.com"),
        App("Microsoft.Sysinternals.Autoruns", "Autoruns", "Diagnóstico", "Todo lo que arranca con Windows, hasta lo más escondido.", "microsoft.com"),
        App("Microsoft.Sysinternals.ProcessExplorer", "Process Explorer", "Diagnóstico", "Administrador de tareas avanzado.", "microsoft.com"),

        // Seguridad
        App("Malwarebytes.Malwarebytes", "Malwarebytes", "Seguridad", "Segunda opinión contra malware y adware, junto a Defender.", "malwarebytes.com", note: "La versión gratuita analiza y limpia; la protección en tiempo real es de pago."),

        // Juegos
        App("Valve.Steam", "Steam", "Juegos", "La tienda y biblioteca de juegos de PC más grande.", "steampowered.com"),
        App("EpicGames.EpicGamesLauncher", "Epic Games", "Juegos", "Tienda de Epic, con juegos gratis cada semana.", "epicgames.com"),
        App("ElectronicArts.EADesktop", "EA app", "Juegos", "Los juegos de Electronic Arts.", "ea.com"),
        App("Ubisoft.Connect", "Ubisoft Connect", "Juegos", "Los juegos de Ubisoft.", "ubisoft.com"),
        App("GOG.Galaxy", "GOG Galaxy", "Juegos", "Juegos sin DRM de GOG.", "gog.com"),
        App("Guru3D.Afterburner", "MSI Afterburner", "Juegos", "Ver FPS y temperaturas en los juegos y ajustar la gráfica.", "msi.com"),

        // Componentes
        App("Microsoft.VCRedist.2015+.x64", "Visual C++ 2015-2022 (64 bits)", "Componentes", "Lo que piden muchos programas y juegos para abrir («falta VCRUNTIME140.dll»).", "microsoft.com", recommended: true, only64: true),
        App("Microsoft.VCRedist.2015+.x86", "Visual C++ 2015-2022 (32 bits)", "Componentes", "La versión de 32 bits, que siguen usando muchos programas.", "microsoft.com", recommended: true),
        App("Microsoft.DotNet.DesktopRuntime.8", ".NET Desktop Runtime 8", "Componentes", "Lo que necesitan los programas hechos con .NET.", "dotnet.microsoft.com", recommended: true),
        App("Microsoft.DirectX", "DirectX (juegos antiguos)", "Componentes", "Las bibliotecas de DirectX 9 que piden los juegos antiguos.", "microsoft.com"),
        App("Oracle.JavaRuntimeEnvironment", "Java", "Componentes", "Solo si algún programa lo pide (firmas digitales, programas de gestión).", "java.com"),

        // Desarrollo
        App("Microsoft.VisualStudioCode", "Visual Studio Code", "Desarrollo", "Editor de código de Microsoft.", "code.visualstudio.com"),
        App("Git.Git", "Git", "Desarrollo", "Control de versiones.", "git-scm.com"),
        App("Python.Python.3.12", "Python 3.12", "Desarrollo", "El lenguaje Python.", "python.org"),
        App("Microsoft.WindowsTerminal", "Terminal Windows", "Desarrollo", "La consola moderna de Windows, con pestañas.", "microsoft.com"),

        // Drivers
        App("Dell.CommandUpdate", "Dell Command Update", "Drivers", "Drivers y BIOS oficiales de los equipos Dell.", "dell.com"),
        App("Lenovo.SystemUpdate", "Lenovo System Update", "Drivers", "Drivers oficiales de los equipos Lenovo.", "lenovo.com"),
        App("HP.SupportAssistant", "HP Support Assistant", "Drivers", "Drivers, BIOS y avisos de los equipos HP.", "hp.com"),
        App("Intel.IntelDriverAndSupportAssistant", "Intel Driver & Support Assistant", "Drivers", "Drivers oficiales de las piezas Intel: gráficos, Wi-Fi, Bluetooth y chipset.", "intel.com"),
        App("IObit.DriverBooster", "Driver Booster", "Drivers", "Busca drivers de todo tipo de piezas cuando el fabricante no los ofrece.", "iobit.com",
            note: "Opcional: la versión gratuita ofrece programas extra al instalar y pide pasar a la de pago. Mejor probar antes Windows Update y la web del fabricante."),
    ];

    /// <summary>El pack sin lo que no funciona en este Windows (en 32 bits, los programas solo de 64).</summary>
    public static IReadOnlyList<WingetApp> PackForThisPc => Pack.Where(a => Is64Bit || !a.Only64).ToList();

    /// <summary>Perfiles de instalación: marcan de golpe los programas de un tipo de equipo.</summary>
    public static IReadOnlyList<WingetProfile> Profiles { get; } =
    [
        new("Básico", "Lo de cualquier equipo recién instalado: navegador, PDF, vídeo, compresor y componentes.",
            ["Google.Chrome", "Adobe.Acrobat.Reader.64-bit", "VideoLAN.VLC", "7zip.7zip", "Microsoft.VCRedist.2015+.x64",
             "Microsoft.VCRedist.2015+.x86", "Microsoft.DotNet.DesktopRuntime.8", "AnyDesk.AnyDesk"]),
        new("Oficina", "Para trabajar: ofimática, correo, PDF y reuniones.",
            ["Google.Chrome", "TheDocumentFoundation.LibreOffice", "Mozilla.Thunderbird", "Adobe.Acrobat.Reader.64-bit",
             "PDFsam.PDFsam", "Zoom.Zoom", "Microsoft.Teams", "7zip.7zip", "Notepad++.Notepad++", "AnyDesk.AnyDesk"]),
        new("Estudiantes", "Clases en línea, apuntes y trabajos.",
            ["Google.Chrome", "TheDocumentFoundation.LibreOffice", "Adobe.Acrobat.Reader.64-bit", "Zoom.Zoom",
             "Microsoft.Teams", "Obsidian.Obsidian", "Google.GoogleDrive", "7zip.7zip", "VideoLAN.VLC"]),
        new("Gaming", "Tiendas de juegos, chat de voz y lo que piden los juegos para arrancar.",
            ["Valve.Steam", "EpicGames.EpicGamesLauncher", "Discord.Discord", "Guru3D.Afterburner", "Microsoft.DirectX",
             "Microsoft.VCRedist.2015+.x64", "Microsoft.VCRedist.2015+.x86", "Microsoft.DotNet.DesktopRuntime.8", "7zip.7zip"]),
        new("Creativo", "Foto, ilustración, audio y vídeo.",
            ["IrfanSkiljan.IrfanView", "Inkscape.Inkscape", "KDE.Krita", "Audacity.Audacity", "OBSProject.OBSStudio",
             "HandBrake.HandBrake", "BlenderFoundation.Blender", "VideoLAN.VLC"]),
        new("Técnico", "Diagnóstico y herramientas de taller.",
            ["CrystalDewWorld.CrystalDiskInfo", "CrystalDewWorld.CrystalDiskMark", "CPUID.CPU-Z", "CPUID.HWMonitor",
             "TechPowerUp.GPU-Z", "REALiX.HWiNFO", "Microsoft.Sysinternals.Autoruns", "Microsoft.Sysinternals.ProcessExplorer",
             "voidtools.Everything", "AntibodySoftware.WizTree", "Rufus.Rufus", "Ventoy.Ventoy", "Notepad++.Notepad++"]),
    ];
}
