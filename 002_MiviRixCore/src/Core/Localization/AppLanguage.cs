/*
 * Lists six app languages; Es is zero and the enum's default value.
 */
namespace MiviRix.Core.Localization;

public enum AppLanguage { Es, En, It, Fr, Pt, Ca }
