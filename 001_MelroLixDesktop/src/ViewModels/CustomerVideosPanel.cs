using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MelroLix.Contracts;

namespace MelroLix.Desktop.ViewModels;

/// <summary>A clip in the customer's videos tab.</summary>
public sealed class VideoClipItem
{
    public VideoClipItem(VideoClipDto clip) => Clip = clip;
    public VideoClipDto Clip { get; }
}

/// <summary>
/// The customer file's videos tab: the sale clips recorded for this customer. Opening a clip's
/// invoice calls back with its id. Loading comes with the customers issue.
/// </summary>
public partial class CustomerVideosPanel : ViewModelBase
{
    private readonly ShellViewModel shell;
    private readonly Guid customerId;
    private readonly Action<Guid?> openInvoice;

    public CustomerVideosPanel(ShellViewModel shell, Guid customerId, Action<Guid?> openInvoice)
    {
        this.shell = shell;
        this.customerId = customerId;
        this.openInvoice = openInvoice;
    }

    public ObservableCollection<VideoClipItem> Clips { get; } = new();

    /// <summary>Loads the clips the first time the tab is opened.</summary>
    public Task EnsureLoadedAsync() => Task.FromException(new NotImplementedException());
}
