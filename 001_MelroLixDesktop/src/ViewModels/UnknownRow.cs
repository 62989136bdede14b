/*
 * Presents one entry from the review's Unknown list as a single line of text, and routes photo
 * requests to the owning CountReviewViewModel.
 */
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

public sealed partial class UnknownRow : ObservableObject
{
    readonly CountReviewViewModel _owner;

    public UnknownRow(CountReportDto u, CountReviewViewModel owner)
    {
        _owner = owner;
        U = u;
    }

    public CountReportDto U { get; }
    /// <summary>
    /// A null or empty note is left out of the text.
    /// </summary>
    public string Text =>
        $"باركود {U.Barcode} × {U.Quantity} · {U.By}" + (U.Note is { Length: > 0 } n ? $" · «{n}»" : "");
    public bool HasPhoto => U.PhotoFileId != null;

    [RelayCommand]
    private Task Photo() => _owner.OpenPhotoAsync(U);
}
