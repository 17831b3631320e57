/*
 * Declares one method for showing a notification with a title and message.
 */
namespace cyviDor.Interfaces
{
    public interface INotification
    {
        void CreateNotification(string title, string message);
    }
}
