/*
 * Names three fix kinds, valued zero to two in listed order.
 */
namespace MiviRix.Core.Events;

public enum FixKind { Repair, Page, Url }
