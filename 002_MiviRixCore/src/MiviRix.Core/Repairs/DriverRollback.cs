using System.Runtime.InteropServices;

namespace MiviRix.Core.Repairs;

/// <summary>
/// Vuelve atrás el último cambio de driver sin diálogo de Windows: es la operación que hace el "Revertir" del Administrador de dispositivos,
/// solo que sin ventanas y devolviendo si se pide reiniciar.
/// </summary>
public static class DriverRollback
{
    /// <summary>
    /// Flag passed to DiRollbackDriver so the rollback runs without Windows showing any window of
    /// its own.
    /// </summary>
    private const uint ROLLBACK_FLAG_NO_UI = 0x0001;

    /// <summary>
    /// SetLastError = true on these imports lets Marshal.GetLastWin32Error report the code of the
    /// call that failed.
    /// </summary>
    [DllImport("setupapi.dll", SetLastError = true)]
    private static extern nint SetupDiCreateDeviceInfoList(nint classGuid, nint hwndParent);

    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool SetupDiOpenDeviceInfoW(nint deviceInfoSet, string deviceInstanceId, nint hwndParent, uint openFlags, ref SP_DEVINFO_DATA deviceInfoData);

    [DllImport("setupapi.dll", SetLastError = true)]
    private static extern bool SetupDiDestroyDeviceInfoList(nint deviceInfoSet);

    [DllImport("newdev.dll", SetLastError = true)]
    private static extern bool DiRollbackDriver(nint deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, nint hwndParent, uint flags, out bool needReboot);

    /// <summary>Intenta volver el driver del dispositivo al anterior. En éxito, <see cref="Result.RebootRequired"/> dice si hay que reiniciar para que se complete.</summary>
    public static Result Rollback(string instanceId)
    {
        // Blank or whitespace ids return early, before any device list is created.
        if (string.IsNullOrWhiteSpace(instanceId))
            return new Result(false, false, "No se conoce el identificador del dispositivo.");

        // Null class GUID and null parent window: an empty device list that is not tied to any one
        // class.
        var set = SetupDiCreateDeviceInfoList(0, 0);
        // -1 is the invalid-handle value, so there is nothing to destroy and the try/finally is
        // skipped.
        if (set == new nint(-1))
            return new Result(false, false, $"Windows no ha podido abrir la lista de dispositivos (error {Marshal.GetLastWin32Error()}).");

        try
        {
            // cbSize must match the struct's marshalled size: 32 bytes on 64-bit (4 + 16 + 4, then
            // 4 padding before the 8-byte Reserved) and 28 on 32-bit.
            var data = new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf<SP_DEVINFO_DATA>() };
            // Adds the device with this instance id to the list and fills data, which
            // DiRollbackDriver then needs.
            if (!SetupDiOpenDeviceInfoW(set, instanceId, 0, 0, ref data))
                return new Result(false, false, $"El dispositivo ya no está conectado (error {Marshal.GetLastWin32Error()}).");

            // The reboot flag only counts when the call returns true.
            if (DiRollbackDriver(set, ref data, 0, ROLLBACK_FLAG_NO_UI, out var reboot))
                return new Result(true, reboot, reboot ? "Vuelto al driver anterior. Reinicia el equipo para terminar." : "Vuelto al driver anterior.");

            // The error is read here, before the finally block calls another API that could
            // overwrite it.
            var error = Marshal.GetLastWin32Error();
            // Codes 2, 259 and the two listed hex values all give the same "no previous driver"
            // message; any other code is shown in eight-digit hex.
            var message = error switch
            {
                2 or unchecked((int)0xE0000203) or unchecked((int)0xE0000228)
                    => "Windows no tiene guardado un driver anterior para este dispositivo: es el primero que se instalo o ya se volvio atrás. Usa un punto de restauración o instala el driver oficial.",
                5 => "Hay que abrir MiviRix como administrador.",
                259 => "Windows no tiene guardado un driver anterior para este dispositivo: es el primero que se instalo o ya se volvio atrás. Usa un punto de restauración o instala el driver oficial.",
                1223 => "Cancelado.",
                _ => $"Windows no ha podido volver al driver anterior (código 0x{error:X8}). Usa un punto de restauración o el Administrador de dispositivos.",
            };
            return new Result(false, false, message);
        }
        finally
        {
            // Runs on every path after the list was created, including the early returns.
            SetupDiDestroyDeviceInfoList(set);
        }
    }

    /// <summary>Indica si Windows puede abrir el dispositivo con ese identificador.</summary>
    public static bool CanOpen(string instanceId)
    {
        var set = SetupDiCreateDeviceInfoList(0, 0);
        // A list that could not be created counts as the device not opening.
        if (set == new nint(-1)) return false;
        try
        {
            var data = new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf<SP_DEVINFO_DATA>() };
            return SetupDiOpenDeviceInfoW(set, instanceId, 0, 0, ref data);
        }
        finally
        {
            SetupDiDestroyDeviceInfoList(set);
        }
    }

    private struct SP_DEVINFO_DATA
    {
        public uint cbSize;
        public Guid ClassGuid;
        public uint DevInst;
        public nint Reserved;
    }

    /// <summary>
    /// On every failure path the code builds Ok and RebootRequired as false.
    /// </summary>
    public sealed record Result(bool Ok, bool RebootRequired, string Message);
}
