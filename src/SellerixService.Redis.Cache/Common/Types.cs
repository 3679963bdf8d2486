/*
 * Task status enum and a memberless notification type enum, used only as default (0) in the shown
 * code.
 */
namespace Sellerix.Notification.Common.Types
{
    public enum TaskStatusType
    {
        INACTIVE,
        ACTIVE,
        DELETED
    }

    public enum NotificationType
    {
    }
}
