/*
 * Base for view models: RunAsync wraps async work, holding IsBusy true throughout and clearing
 * Error first, then showing an ApiException's message as it is and any other exception's message
 * behind a generic prefix.
 */
using System.Threading.Tasks;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace MelroLix.Desktop.ViewModels;

public abstract partial class ViewModelBase : ObservableObject
{
    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private string? error;

    protected async Task RunAsync(System.Func<Task> work)
    {
        IsBusy = true;
        // Cleared before the work starts, so a message from an earlier failed run does not linger
        // after a success.
        Error = null;
        try
        {
            await work();
        }
        catch (ApiException ex)
        {
            Error = ex.Message;
        }
        catch (System.Exception ex)
        {
            Error = $"حدث خطأ غير متوقع: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }
}
