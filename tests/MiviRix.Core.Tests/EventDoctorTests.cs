using MiviRix.Core.Events;
using MiviRix.Core.Models;
using MiviRix.Core.Repairs;
using static MiviRix.Core.Hardware.SoftwareInventory;

namespace MiviRix.Core.Tests;

public class EventDoctorTests
{
    private static readonly DateTime Now = new(2025, 3, 10, 12, 0, 0);

    private static EventLine Event(string provider, int id, int hoursAgo = 1, string message = "", int level = 2) =>
        new(id, Now.AddHours(-hoursAgo), [], provider, level, message);

    [Fact]
    public void EventsAreGroupedExplainedAndSortedByImportance()
    {
        EventLine[] events =
        [
            Event("Microsoft-Windows-Kernel-Power", 41, 30, "El sistema se ha reiniciado sin apagarse correctamente primero.", 1),
            Event("Microsoft-Windows-Kernel-Power", 41, 5, "El sistema se ha reiniciado sin apagarse correctamente primero.", 1),
            Event("Disk", 7, 2, "El dispositivo \\Device\\Harddisk0\\DR0 tiene un bloque defectuoso."),
            Event("Microsoft-Windows-DistributedCOM", 10016),
            Event("Microsoft-Windows-DistributedCOM", 10016),
            Event("Un proveedor cualquiera", 1234),
        ];

        var issues = PatternEngine.Group(events);
        var report = new EventReport(true, 7, issues, events.Length);

        Assert.Equal(["disk", "power", "dcom"], issues.Select(i => i.Key));
        var power = issues[1];
        Assert.Equal(CheckSeverity.Warning, power.Severity);
        Assert.Equal(2, power.Count);
        Assert.Equal(new DateTimeOffset(Now.AddHours(-5)), power.Last);
        Assert.Equal(["10/03/2025 07:00 · El sistema se ha reiniciado sin apagarse correctamente primero."], power.Examples);
        Assert.Contains("Microsoft-Windows-Kernel-Power · evento 41", power.Technical);
        Assert.Equal((1, 1, 1), (report.Critical, report.Warnings, report.Harmless));
    }

    [Fact]
    public void RepeatedEventsRaiseTheSeverityOneLevel()
    {
        var power = PatternEngine.Group(Enumerable.Range(0, 5).Select(h => Event("Microsoft-Windows-Kernel-Power", 41, h)));
        var crashes = PatternEngine.Group(Enumerable.Range(0, 10).Select(h => Event("Application Error", 1000, h)));
        var fewCrashes = PatternEngine.Group(Enumerable.Range(0, 9).Select(h => Event("Application Error", 1000, h)));
        var dcom = PatternEngine.Group(Enumerable.Range(0, 100).Select(h => Event("Microsoft-Windows-DistributedCOM", 10016, h)));

        Assert.Equal(CheckSeverity.Critical, power.Single().Severity);
        Assert.Equal(CheckSeverity.Warning, crashes.Single().Severity);
        Assert.Equal(CheckSeverity.Info, fewCrashes.Single().Severity);
        Assert.Equal(CheckSeverity.Ok, dcom.Single().Severity);
    }

    [Fact]
    public void OnlyTheListedIdsOfAProviderMatch()
    {
        Assert.Empty(PatternEngine.Group([Event("Disk", 15), Event("Service Control Manager", 7036, level: 4)]));
        Assert.Equal("gpu", PatternEngine.Group([Event("nvlddmkm", 153)]).Single().Key);
    }

    [Fact]
    public void EveryRepairTheDoctorOffersIsInTheCatalogue()
    {
        (string, int)[] known =
        [
            ("BugCheck", 1001), ("Microsoft-Windows-MemoryDiagnostics-Results", 1102), ("Microsoft-Windows-WHEA-Logger", 18),
            ("Microsoft-Windows-WHEA-Logger", 19), ("Disk", 7), ("Disk", 153), ("Ntfs", 55), ("EventLog", 6008), ("Display", 4101),
            ("Microsoft-Windows-WindowsUpdateClient", 20), ("Service Control Manager", 7026), ("Service Control Manager", 7000),
            ("Tcpip", 4199), ("Application Hang", 1002), ("Microsoft-Windows-DNS-Client", 1014), ("Microsoft-Windows-Time-Service", 129),
        ];
        var issues = PatternEngine.Group(known.Select(k => Event(k.Item1, k.Item2)));

        Assert.Equal(known.Length, issues.Count);
        Assert.All(issues.SelectMany(i => i.Fixes).Where(f => f.Kind == FixKind.Repair),
            f => Assert.NotNull(RepairCatalog.Find(f.Target)));
    }
}
