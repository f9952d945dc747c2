// Stand-in de LibreHardwareMonitorLib para MiviRix: solo los miembros que MiviRix usa.
// La biblioteca real lee los sensores a través de un driver de núcleo; este sustituto no
// encuentra hardware: Computer.Hardware queda vacío y el programa sigue con sus otros lectores.
namespace LibreHardwareMonitor.Hardware;

public enum HardwareType
{
    Motherboard, SuperIO, Cpu, Memory, GpuNvidia, GpuAmd, GpuIntel, Storage, Network, Cooler, EmbeddedController, Psu, Battery
}

public enum SensorType
{
    Voltage, Current, Power, Clock, Temperature, Load, Frequency, Fan, Flow, Control, Level, Factor, Data, SmallData, Throughput, TimeSpan, Energy, Noise
}

public interface ISensor
{
    SensorType SensorType { get; }
    string Name { get; }
    Identifier Identifier { get; }
    float? Value { get; }
    float? Min { get; }
    float? Max { get; }
}

public interface IHardware
{
    HardwareType HardwareType { get; }
    string Name { get; }
    Identifier Identifier { get; }
    IHardware[] SubHardware { get; }
    ISensor[] Sensors { get; }
    void Update();
}

/// <summary>Ruta que identifica un hardware o un sensor ("/intelcpu/0/temperature/1").</summary>
public sealed class Identifier(params string[] parts)
{
    public override string ToString() => "/" + string.Join("/", parts);
}

/// <summary>El equipo: se activan los grupos de hardware que se quieren leer y se abre.</summary>
public sealed class Computer
{
    public bool IsCpuEnabled { get; set; }
    public bool IsGpuEnabled { get; set; }
    public bool IsMemoryEnabled { get; set; }
    public bool IsMotherboardEnabled { get; set; }
    public bool IsControllerEnabled { get; set; }
    public bool IsStorageEnabled { get; set; }
    public bool IsBatteryEnabled { get; set; }
    public bool IsPsuEnabled { get; set; }

    /// <summary>El hardware encontrado: sin driver de sensores, ninguno.</summary>
    public IList<IHardware> Hardware { get; } = new List<IHardware>();

    public void Open() { }

    public void Close() => Hardware.Clear();
}
