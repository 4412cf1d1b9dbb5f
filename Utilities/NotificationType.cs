/*
 * Three notification levels; an unassigned value defaults to Silent, the first member.
 */
namespace Utilities
{
    public enum NotificationType
    {
        Silent,
        Inform,
        Ask
    }
}
