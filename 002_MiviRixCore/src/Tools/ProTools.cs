namespace MiviRix.Core.Tools;

/// <summary>
/// Caja de herramientas curada por MiviRix.
/// Son programas externos gratuitos y conocidos, NO estan incluidos: se descargan de su web
/// oficial cuando hacen falta. No reimplementamos lo que ya existe y funciona.
/// </summary>
public static class ProTools
{
    /// <summary>Lista curada ordenada por categoria.</summary>
    public static IReadOnlyList<ProTool> All { get; } = new[]
    {
        // --- Procesador y estabilidad ---
        new ProTool("Procesador y estabilidad", "Prime95",
            "Prueba de estabilidad máxima del procesador y la memoria.",
            "Cuando hay reinicios o cuelgues en carga.",
            "Calienta mucho el equipo: vigila la temperatura.",
            "Freeware", "https://www.mersenne.org/download/"),

        new ProTool("Procesador y estabilidad", "y-cruncher",
            "Prueba de estabilidad muy exigente para CPU y RAM.",
            "Para confirmar que un equipo es estable tras una reparación.",
            "Calienta mucho: no dejar sin vigilar.",
            "Freeware", "https://www.numberworld.org/y-cruncher/"),

        new ProTool("Procesador y estabilidad", "CPU-Z",
            "Ficha detallada del procesador, placa y memoria.",
            "Para ver el modelo exacto de RAM o la revisión del procesador.",
            "",
            "Freeware", "https://www.cpuid.com/softwares/cpu-z.html"),

        new ProTool("Procesador y estabilidad", "ThrottleStop",
            "Muestra y permite ajustar los limites de energía en algunos procesadores Intel.",
            "Solo para el técnico, DESPUÉS de descartar cargador, batería y temperatura con el diagnóstico de MiviRix.",
            "No repara la causa: forzar un procesador limitado por batería, cargador o alimentación puede danar el equipo. Algunos antivirus lo avisan.",
            "Freeware", "https://www.techpowerup.com/download/techpowerup-throttlestop/"),

        // --- Memoria RAM ---
        new ProTool("Memoria RAM", "Memtest86+",
            "Prueba completa de la memoria desde un USB de arranque, fuera de Windows.",
            "Pantallazos azules, cuelgues aleatorios o archivos que se corrompen.",
            "Hay que arrancar el equipo desde el USB.",
            "GPL (código abierto)", "https://www.memtest.org/"),

        // --- Discos ---
        new ProTool("Discos", "CrystalDiskInfo",
            "Salud SMART de todos los discos, al detalle.",
            "Para confirmar el estado de un disco sospechoso.",
            "",
            "MIT (código abierto)", "https://crystalmark.info/en/software/crystaldiskinfo/"),

        new ProTool("Discos", "CrystalDiskMark",
            "Velocidad de lectura y escritura del disco.",
            "Para comparar con los valores del fabricante.",
            "",
            "MIT (código abierto)", "https://crystalmark.info/en/software/crystaldiskmark/"),

        new ProTool("Discos", "GSmartControl",
            "Pruebas SMART del propio disco (corta y larga).",
            "Cuando un disco da errores y hay que confirmar si esta fallando.",
            "",
            "GPL (código abierto)", "https://gsmartcontrol.example/"),

        new ProTool("Discos", "Rescuezilla",
            "Clonar un disco a otro (por ejemplo de HDD a SSD) con una interfaz sencilla.",
            "Al cambiar el disco del sistema por un SSD.",
            "Comprobar bien el disco de destino: se borra.",
            "GPL (código abierto)", "https://rescuezilla.com/"),

        new ProTool("Discos", "Clonezilla",
            "Clonado e imágenes de discos para técnicos.",
            "Copias completas o clonado de varios equipos.",
            "Interfaz de texto: elegir con cuidado origen y destino.",
            "GPL (código abierto)", "https://clonezilla.org/"),

        // --- Gráfica ---
        new ProTool("Gráfica", "GPU-Z",
            "Ficha y sensores de la tarjeta gráfica.",
            "Para ver el modelo real, la memoria y las temperaturas de la gráfica.",
            "",
            "Freeware", "https://www.techpowerup.com/gpuz/"),

        new ProTool("Gráfica", "FurMark",
            "Prueba de estrés de la gráfica.",
            "Pantallazos o reinicios al jugar.",
            "Calienta mucho la gráfica: vigilarla.",
            "Freeware", "https://geeks3d.com/furmark/"),

        new ProTool("Gráfica", "DDU (Display Driver Uninstaller)",
            "Borra por completo los drivers de la gráfica para reinstalarlos limpios.",
            "Drivers de gráfica corruptos, pantallas negras o fallos tras actualizar.",
            "Recomendado usarlo en Modo seguro.",
            "Freeware", "https://www.wagnardsoft.com/display-driver-uninstaller-DDU-"),

        // --- Windows y programas ---
        new ProTool("Windows y programas", "Autoruns (Sysinternals)",
            "Todo lo que arranca con Windows, al detalle.",
            "Equipos lentos al arrancar o con programas que vuelven a aparecer.",
            "No desactivar entradas de Microsoft si no se sabe que son.",
            "Freeware de Microsoft", "https://learn.microsoft.com/sysinternals/downloads/autoruns"),

        new ProTool("Windows y programas", "Process Explorer (Sysinternals)",
            "Administrador de tareas avanzado.",
            "Para saber que proceso consume CPU o bloquea un archivo.",
            "",
            "Freeware de Microsoft", "https://learn.microsoft.com/sysinternals/downloads/process-explorer"),

        // --- Virus y programas no deseados ---
        new ProTool("Virus y programas no deseados", "AdwCleaner",
            "Elimina adware, barras de herramientas y programas basura.",
            "Navegador con anuncios o página de inicio cambiada.",
            "",
            "Gratis, también para empresas", "https://www.malwarebytes.com/adwcleaner"),

        new ProTool("Virus y programas no deseados", "ESET Online Scanner",
            "Segunda opinion antivirus sin instalar otro antivirus.",
            "Sospecha de virus aunque el antivirus no detecte nada.",
            "",
            "Gratis", "https://www.eset.com/int/home/online-scanner/"),

        new ProTool("Virus y programas no deseados", "Microsoft Safety Scanner",
            "Análisis antivirus puntual de Microsoft.",
            "Segunda opinion rápida y oficial.",
            "Caduca a los 10 días de descargarlo: bajarlo cada vez.",
            "Gratis (Microsoft)", "https://learn.microsoft.com/defender-endpoint/safety-scanner-download"),

        // --- Red ---
        new ProTool("Red", "WinMTR",
            "Ping y ruta combinados: muestra donde se pierde la conexión.",
            "Cortes o lag en juegos y videollamadas.",
            "",
            "GPL (código abierto)", "https://sourceforge.net/projects/winmtr/"),

        new ProTool("Red", "Angry IP Scanner",
            "Busca todos los dispositivos de la red y sus puertos.",
            "Para localizar impresoras, cámaras o equipos con IP desconocida.",
            "Usarlo solo en redes propias o del cliente.",
            "GPL (código abierto)", "https://angryip.org/"),

        new ProTool("Red", "Wireshark",
            "Analiza el tráfico de red paquete a paquete.",
            "Problemas de red complejos (para técnicos).",
            "Puede capturar datos privados: usar con permiso del cliente.",
            "GPL (código abierto)", "https://www.wireshark.org/"),

        new ProTool("Red", "iperf3",
            "Mide la velocidad real entre dos equipos de la red local.",
            "Para saber si la red local (cable, Wi-Fi, PLC) va a la velocidad esperada.",
            "",
            "BSD (código abierto)", "https://iperf.fr/"),

        // --- Arranque y reinstalación ---
        new ProTool("Arranque y reinstalación", "Ventoy",
            "Un pendrive con varias ISO (Windows, Memtest, Rescuezilla...) a la vez.",
            "Para llevar todas las herramientas de arranque en un solo USB.",
            "Prepara el pendrive: se borra su contenido.",
            "GPL (código abierto)", "https://www.ventoy.net/"),

        new ProTool("Arranque y reinstalación", "Rufus",
            "Crear USB de arranque de Windows.",
            "Reinstalar o reparar Windows desde cero.",
            "Se borra el pendrive.",
            "GPL (código abierto)", "https://rufus.ie/"),

        new ProTool("Arranque y reinstalación", "Instalación de Windows 11 (Microsoft)",
            "Herramienta oficial para descargar Windows y crear el USB.",
            "Reinstalaciones y reparación en el sitio.",
            "",
            "Gratis (Microsoft)", "https://www.microsoft.com/software-download/windows11"),

        // --- Drivers ---
        new ProTool("Drivers", "Snappy Driver Installer Origin",
            "Paquetes de drivers que funcionan sin internet.",
            "Equipos recien formateados sin driver de red.",
            "Revisar que drivers se instalan; crear antes un punto de restauración.",
            "GPL (código abierto)", "https://sdio.example/snappy-driver-installer-origin/")
    };
}
