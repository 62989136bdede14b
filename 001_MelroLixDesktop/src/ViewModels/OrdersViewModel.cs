/*
 * Loads orders for the chosen status from the API, wraps each in an OrderRow that points back
 * here, and lists them in Orders. Approving or rejecting an order posts the decision and then
 * reloads the list. Changing Filter reloads through the generated OnFilterChanged hook. Opening a
 * statement downloads the file's bytes into a temp folder and hands the path to the OS.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

using MelroLix.Contracts;
using MelroLix.Desktop.Services;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>Approval inbox: lists orders by status and records decisions.</summary>
public partial class OrdersViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;

    /// <summary>
    /// Starts as "Pending"; every change to it reloads the list through OnFilterChanged.
    /// </summary>
    [ObservableProperty] private string filter = "Pending";

    public ObservableCollection<OrderRow> Orders { get; } = [];

    public OrdersViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        LoadAsync();
    }

    public bool CanApprove => shell.Api.Can("orders.approve");
    /// <summary>
    /// Changes to Orders don't raise this, so LoadAsync raises it by hand once the list is
    /// refilled.
    /// </summary>
    public bool IsEmpty => !IsBusy && Orders.Count == 0;

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        List<OrderDto>? orders = await shell.Api.GetAsync<List<OrderDto>>(
            "api/orders?status=" + (Filter == "All" ? "" : Filter));
        Orders.Clear();
        foreach (var o in orders) Orders.Add(new OrderRow(o, this));
        OnPropertyChanged(nameof(IsEmpty));
    });

    public Task DecideAsync(OrderRow row, bool approve) => RunAsync(async () =>
    {
        // AcceptDiscount null means the approver hasn't chosen yet, and an order with a proposed
        // discount can't be approved in that state.
        if (approve && row.HasDiscount && row.AcceptDiscount is null)
            throw new ApiException(400, "discount_decision", "اختر قبول التخفيض المقترح أو رفضه قبل الاعتماد.");

        await shell.Api.PostAsync<object>(
            $"api/approvals/order/{row.Order.Id}/{(approve ? "approve" : "reject")}",
            new DecisionRequest { AcceptDiscount = approve ? row.AcceptDiscount : null });
        // Reloading afterwards lets the decided order drop out of a status-filtered list.
        await LoadAsync();
    });

    public void OpenCustomer(Guid id) => shell.OpenCustomer(id);

    /// <summary>Open the salesperson's draft for editing.</summary>
    public void OpenDraft(Guid id) => shell.Push(new SaleViewModel(shell, draftId: id));

    /// <summary>Fetch the file into a temp folder and hand it to the OS viewer.</summary>
    public Task OpenStatementAsync(OrderDto o, CustomerDocDto d) => RunAsync(async () =>
    {
        byte[] bytes = await shell.Api.GetBytesAsync(
            $"api/customers/{o.CustomerAccountId}/documents/{d.Id}/file");
        string dir = Path.Combine(Path.GetTempPath(), "MelroLix-Docs");
        Directory.CreateDirectory(dir);
        // The file is named by its id; the upload's extension is kept only for known document types.
        string safe = $"{d.Id:N}{TempFiles.ViewerExtension(d.FileName)}";
        string path = Path.Combine(dir, safe);
        File.WriteAllBytes(path, bytes);
        System.Diagnostics.Process.Start(
            new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
    });

    [RelayCommand]
    private void SetFilter(string? f)
    {
        Filter = f;
    }

    partial void OnFilterChanged(string value) => _ = LoadAsync();
}
