namespace MiviRix.Core.Tools;

/// <summary>Un programa util para un técnico.</summary>
/// <param name="Url">Web oficial, siempre la más segura.</param>
public sealed record ProTool(
    string Category,
    string Name,
    string Purpose,
    string When,
    string Caution,
    string License,
    string Url
);
