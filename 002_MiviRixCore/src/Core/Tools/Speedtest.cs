/*
 * Lists four speed-test phases, valued Ping zero through Done three.
 */
namespace MiviRix.Core.Tools;

public enum SpeedPhase { Ping, Download, Upload, Done }
