/*
 * Theme, density, close and temperature enums; each defaults to its first member.
 */
namespace MiviRix.Core.Settings;

public enum ThemeMode { Dark, Light, Auto }
public enum Density { Comfortable, Compact }
public enum CloseBehavior { Exit, Tray }
public enum TemperatureUnit { Celsius, Fahrenheit }
