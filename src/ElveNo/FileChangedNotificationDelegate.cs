/*
 * Parameterless callback signature for file change notifications.
 */
namespace ElveNo
{
    public delegate void FileChangedNotificationDelegate();
}
