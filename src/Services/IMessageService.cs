/*
 * Defines four kinds of user alert, each taking its text and returning a task; MessageService
 * implements it.
 */
namespace EvveLin.Services
{
    public interface IMessageService
    {
        Task ShowAsync(string message);
        Task ShowErrorAsync(string errorMessage);
        Task ShowSuccessAsync(string successMessage);

        Task ShowPermissionAsync(string permissionMessage);
    }
}
