namespace MiviRix.App.ViewModels;

/// <summary>Estado de la telemetría en vivo que muestra el panel: llegando, cargando, antigua o con error.</summary>
public enum LiveDataState { Live, Loading, Stale, Error }
