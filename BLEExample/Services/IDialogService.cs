/*
 * Contract for showing the user a titled message as an awaitable task.
 */
using System.Threading.Tasks;

namespace BLEExample.Services
{
    public interface IDialogService
    {
        Task ShowMessage(string message, string title);
    }
}
