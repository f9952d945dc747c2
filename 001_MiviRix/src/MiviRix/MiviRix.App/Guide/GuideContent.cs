/*
 * Holds the fixed text of the first-run quick guide and of the legal texts that the user must
 * accept. Each GuidePage bundles an id, a version string in Since, an icon glyph, an accent
 * colour, a title, a body and bullet lines, plus an optional jump target given as a ViewModel
 * class name with its button label. Terms and Privacy are computed properties, so they are rebuilt
 * from CompanyInfo and LegalVersion on every read. Pages is built once, when the type is first
 * initialised, and keeps its entries in declaration order.
 */
using MiviRix.Core;

namespace MiviRix.App.Guide;

/// <summary>Una pagina de la guia rapida.</summary>
/// <param name="Target">Nombre de la clase del ViewModel al que lleva el boton "Saltar a esta parte", null si va
/// al inicio del programa.</param>
/// <param name="TargetLabel">Texto del boton de salto; vacio si Target es null.</param>
public sealed record GuidePage(string Id, string Since, string Glyph, string Color,
                               string Title, string Text, string[] Bullets,
                               string? Target = null, string TargetLabel = "");

/// <summary>Contenido de la guia rapida en el primer arranque y textos legales.</summary>
public static class GuideContent
{
    /// <summary>Version de los textos legales.</summary>
    public const string LegalVersion = "1";
    /// <summary>Introduccion a los textos, visible sin abrirlos.</summary>
    public const string LegalSummary = "MiviRix es gratuito y lo ofrece GarriNor BCN. Funciona en tu equipo: los datos que lee (piezas, número de serie, estado) se quedan en tu ordenador y solo se envian si tu pulsas WhatsApp, correo, informe o soporte remoto. Las reparaciones y cambios se hacen solo cuando tu los confirmas; aun así, conviene tener copia de tus archivos. Para usar MiviRix tienes que aceptar las condiciones de uso y la política de privacidad.";

    public const string LegalId = "";

    /// <summary>
    /// Built as a verbatim interpolated string, so the source line breaks become part of the text
    /// and the doubled quotes around "tal cual" come out as single quote marks. The tax id part is
    /// added only when CompanyInfo.TaxId has a non-zero length; when its length is zero, the
    /// company name is followed directly by ", Barcelona". The header shows LegalVersion, so
    /// changing that constant changes the version shown in both Terms and Privacy.
    /// </summary>
    public static string Terms => @$"CONDICIONES DE USO DE MIVIRIX (versión {LegalVersion})

1. Titular
MiviRix es un programa de {CompanyInfo.Name}{(CompanyInfo.TaxId.Length > 0 ? $" ({CompanyInfo.TaxId})" : "")}, Barcelona (España). Contacto: {CompanyInfo.Email} · {CompanyInfo.Phone}.

2. Licencia
Se concede una licencia gratuita, personal e intransferible para instalar y usar MiviRix en tus equipos. No está permitido vender, alquilar, modificar, descompilar ni distribuir el programa como propio. MiviRix, su nombre y su logotipo pertenecen a {CompanyInfo.Name}.

3. Uso del programa
MiviRix muestra información del equipo y ofrece herramientas de mantenimiento y reparación (limpieza, drivers, programas, copias, reparaciones de Windows). Cada acción que cambia algo se explica y se pide confirmación antes de hacerla. El usuario decide qué acciones ejecuta.

4. Responsabilidad
MiviRix se ofrece ""tal cual"", sin garantía de que resuelva todos los problemas. Antes de cambios importantes crea un punto de restauración, pero recomendamos tener siempre una copia de seguridad de los archivos. En la medida que permita la ley, {CompanyInfo.Name} no responde de pérdidas de datos, averías o daños derivados del uso del programa, salvo dolo o negligencia grave.

5. Programas de terceros
Algunas funciones descargan programas de sus webs oficiales (por ejemplo con winget, AnyDesk, Supremo o Snappy Driver Installer Origin). Cada uno tiene su propia licencia, que acepta el usuario al usarlo. Algunos son gratuitos solo para uso personal; MiviRix lo indica cuando lo sabe.

6. Actualizaciones
MiviRix comprueba si hay una versión nueva en la web de {CompanyInfo.Name} y avisa; la actualización se instala solo si el usuario la acepta.

7. Ley aplicable
Estas condiciones se rigen por la ley española. Para cualquier conflicto serán competentes los juzgados que correspondan según la normativa de consumidores; si no, los de Barcelona.";

    /// <summary>
    /// Uses the same construction and the same tax id condition as Terms. CompanyInfo.Email is
    /// inserted twice, once in the controller line and once in the rights section, so both places
    /// always show the same address. Because this is an expression-bodied property, a change to any
    /// CompanyInfo value shows up the next time the text is read.
    /// </summary>
    public static string Privacy => @$"POLÍTICA DE PRIVACIDAD DE MIVIRIX (versión {LegalVersion})

Responsable: {CompanyInfo.Name}{(CompanyInfo.TaxId.Length > 0 ? $" ({CompanyInfo.TaxId})" : "")}, Barcelona (España). Contacto: {CompanyInfo.Email}.

Qué datos usa MiviRix
Lee en tu equipo información técnica: modelo, piezas, número de serie, estado de discos y batería, errores de Windows, programas instalados y redes. Esa información se guarda solo en tu ordenador (carpeta de datos de MiviRix) y no se envía automáticamente a ningún servidor.

Cuando se envian datos
Solo cuando tú lo decides: al pulsar WhatsApp o correo (se abre tu aplicación con el mensaje para que lo revises antes de enviarlo), al enviar un informe o un informe de fallo, o al dar el código de soporte remoto a un técnico. En esos casos tratamos los datos para darte soporte técnico, con tu consentimiento y por la relacion de servicio contigo. Los guardamos el tiempo necesario para atenderte y cumplir obligaciones legales.

Otros servicios
Para comprobar actualizaciones se consulta la web de {CompanyInfo.Name}. Para mostrar los logotipos de los programas se pide el icono de su web a un servicio de iconos (solo se envía el nombre de la web del programa, nada de tu equipo). WhatsApp, Gmail, Outlook, AnyDesk, Supremo y demás servicios tienen sus propias políticas de privacidad.

Cookies
MiviRix es un programa de escritorio y no usa cookies.

Tus derechos
Puedes pedir acceso, rectificación, supresión, oposición, limitación y portabilidad escribiendo a {CompanyInfo.Email}. También puedes reclamar ante la Agencia Española de Protección de Datos (www.aepd.es). Para borrar los datos locales, borra la carpeta de datos de MiviRix o desinstala el programa.";

    /// <summary>
    /// Each entry passes its arguments in GuidePage order: Id, Since, Glyph, Color, Title, Text and
    /// Bullets, then Target and TargetLabel. The first and the last entries leave out both optional
    /// arguments, so they get a null target and an empty label. Targets are plain strings, so the
    /// compiler does not check them against the ViewModel classes, and two pages point to the same
    /// class. The entries are not sorted by Since; for example, 1.28.0 comes before 1.27.0.
    /// CompanyInfo.Name in the first page is read only once, when the field is initialised. The
    /// readonly modifier stops the field from being reassigned, but array elements can still be
    /// replaced.
    /// </summary>
    public static readonly GuidePage[] Pages =
    [
        new("bienvenida", "1.0.0", "\uE95E", "#22D3EE", "Bienvenido a MiviRix",
            $"La herramienta gratuita de {CompanyInfo.Name} para saber como esta tu ordenador, arreglar lo habitual y pedir ayuda cuando haga falta. Esta guía dura dos minutos: puedes saltarla y verla cuando quieras en Guía rápida.",
            ["Todo lo que cambia se explica antes y se puede deshacer.", "No envia nada a nadie sin que tu lo pidas.", "Modo cliente (lo esencial) y modo técnico (todas las herramientas), abajo en el menú."]),

        new("panel", "1.0.0", "\uE9D9", "#38BDF8", "Panel en tiempo real",
            "Procesador, gráfica, memoria, discos y temperaturas al momento, con gráficas de los últimos minutos.",
            ["Verde: bien. Amarillo: vigilar. Rojo: necesita atención.", "Si no sale la temperatura del procesador, pulsa Activar sensores completos.", "Historial 24 h guarda como ha ido el equipo durante el día."],
            "DashboardViewModel", "Abrir el panel"),

        new("revision", "1.0.0", "\uE9F5", "#F59E0B", "Revisión completa y salud",
            "Un solo botón prueba todo el equipo y genera el informe. Salud y seguridad pone una nota de 0 a 100 y explica cada aviso.",
            ["Revisión completa: sistema, red, procesador, gráfica, disco y memoria.", "Errores del equipo traduce los fallos de Windows a lenguaje claro.", "Pruebas: teclado, pantalla, sonido, cámara y más."],
            "FullCheckViewModel", "Abrir revisión completa"),

        new("reparar", "1.0.0", "\uE90F", "#10B981", "Reparar Windows",
            "Las reparaciones de siempre con un clic: internet, Windows Update, archivos del sistema, impresoras... Cada una dice que hace y cuanto tarda.",
            ["Antes de cambios importantes se crea un punto de restauración.", "Todo queda anotado en el registro de acciones.", "Si algo no se arregla, en Soporte e informes nos avisas."],
            "RepairsViewModel", "Abrir reparación"),

        new("drivers", "1.21.0", "\uE7F8", "#10B981", "Drivers",
            "Detecta tu equipo y sus piezas, corrige los dispositivos que fallan y actualiza drivers de forma segura.",
            ["Windows Update: drivers firmados por Microsoft, con un clic.", "La herramienta oficial de tu marca (Dell, Lenovo, HP, Intel).", "Driver anterior: si un driver nuevo va peor, vuelve al que tenías."],
            "DriversViewModel", "Abrir drivers"),

        new("limpieza", "1.0.0", "\uEA99", "#14B8A6", "Limpieza y programas",
            "Libera espacio sin tocar tus archivos, acelera el encendido e instala o actualiza programas desde sus webs oficiales.",
            ["Limpieza segura: temporales y caches, nunca documentos ni fotos.", "Programas al iniciar: desactiva los que frenan el arranque.", "Programas: más de 140 aplicaciones, perfiles (Básico, Oficina, Gaming...) y actualizar todo."],
            "AppsViewModel", "Abrir programas"),

        new("copias", "1.0.0", "\uE81C", "#A78BFA", "Copias y puntos de restauración",
            "Protege tus archivos y tu Windows antes de que pase algo.",
            ["Copias a un USB o a otro disco que se hacen solas.", "Punto de restauración con nombre y fecha, también automático cada semana.", "Guardar los datos del equipo antes de formatear (Wi-Fi, favoritos, programas)."],
            "BackupViewModel", "Abrir copias"),

        new("soporte", "1.0.0", "\uE95B", "#F472B6", "Soporte e informes",
            "Si necesitas ayuda, escríbenos y un técnico puede conectarse a tu equipo, siempre con tu permiso.",
            ["WhatsApp o correo con tu mensaje ya escrito.", "AnyDesk o Supremo: el técnico solo entra si le das el código y aceptas.", "Informe PDF del equipo e historial de revisiones."],
            "RemoteSupportViewModel", "Abrir soporte"),

        new("taller", "1.22.0", "\uE90F", "#FB923C", "Taller: fichas de reparación",
            "Para técnicos (modo técnico): todo lo de un equipo que entra al taller, desde la recepción hasta la entrega con garantía.",
            ["Datos del cliente, del equipo y fotos (también con la cámara del portátil).", "Diagnóstico básico, intermedio o avanzado y presupuesto con garantía de 1 a 6 meses o sin garantía.", "WhatsApp del cliente con mensajes listos y PDF de entrada, presupuesto y entrega."],
            "WorkshopViewModel", "Abrir el taller"),

        new("herramientas", "1.28.0", "\uE90F", "#60A5FA", "Herramientas nuevas",
            "En Mi equipo > Herramientas tienes utilidades del día a día. Solo leen tu equipo: no cambian nada de Windows.",
            ["Qué ocupa el disco: un mapa de colores con las carpetas más grandes.", "Contraseñas Wi-Fi guardadas, para conectar el móvil o una impresora.", "Monitor de cortes de Internet, con un registro para reclamar a la operadora.", "Ficha para la garantía, prueba de pendrives USB y prueba del cargador del portátil.", "Al abrir MiviRix te sugerimos crear un punto de restauración para poder volver atrás si algo falla."],
            "ToolboxViewModel", "Abrir herramientas"),

        new("ayuda", "1.27.0", "\uE95B", "#22D3EE", "Pedir ayuda en un clic",
            "El botón Pedir ayuda del menú guarda un informe básico de tu equipo y abre WhatsApp con el mensaje escrito. Tú decides si lo envías.",
            ["Avisos de disco: solo te avisa cuando un disco empeora, no cada vez que abres MiviRix.", "Resumen semanal opcional en Configuración > Notificaciones.", "Registro de errores local en Configuración > Datos y diagnóstico."],
            "RemoteSupportViewModel", "Abrir soporte"),

        new("trucos", "1.0.0", "\uE82F", "#60A5FA", "Trucos rápidos",
            "Para moverte por MiviRix en segundos.",
            ["Ctrl+K: busca cualquier pantalla o acción (limpiar, dns, copia...).", "Personalización: tema, color y tamaño. Configuración: idioma, avisos y datos.", "Si MiviRix falla, te ofrece enviarnos el informe del fallo para arreglarlo."]),
    ];
}
