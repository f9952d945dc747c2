/*
 * Defines backup schedules and winget states; first members are the defaults.
 */
namespace MiviRix.Core.Maintenance;

public enum BackupSchedule { Manual, Daily, Weekly, AtLogon }

public enum WingetState { Ok, Missing, TooOld, WindowsTooOld }
