/*
 * Builds and caches property descriptors that compiled XAML bindings use to read, and for some
 * properties write, values on view models and contract DTOs. The view models and DTOs cover heat
 * map rows, price watching, purchase details and their returns, and tabbed purchase-invoice
 * drafts. Each public accessor checks its own static field, and on a miss builds a ClrPropertyInfo
 * from a property name, a getter lambda that casts the target and reads the property directly, an
 * optional setter and a declared type. It then stores the descriptor and returns it. The accessors
 * share no state with one another and need no call order, and the first call to each one pays for
 * the allocation. The two private methods at the end expose PurchaseDraft.SupplierRef as a plain
 * object-typed getter and setter pair.
 */
using global::System;
using global::Avalonia;
using global::Avalonia.Metadata;
using global::Avalonia.Platform;
using global::Avalonia.Controls;
using global::System.Numerics;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Styling;
using global::MelroLix.Desktop;
using global::Avalonia.Controls.Templates;
using global::Avalonia.Controls.Converters;
using global::Avalonia.Media;
using global::Avalonia.Media.Transformation;
using global::Avalonia.Layout;
using global::MelroLix.Desktop.ViewModels;

#pragma warning disable 0105

#pragma warning disable 1591

namespace CompiledAvaloniaXaml
{
    using System.Collections.Generic;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Controls.Primitives.PopupPositioning;
    using Avalonia.Markup.Xaml;
    internal partial class XamlIlHelpers
    {
        /// <summary>
        /// Returns the descriptor for HeatRow.Name. The first call builds it, and every later call
        /// returns the instance held in foi as long as that field is not null.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lhz()
        {
            // Returns early when foi is already set, so repeated binding setups reuse one
            // descriptor instead of allocating a new one each time.
            if (foi != null)
                return foi;

            // The getter casts its target to HeatRow, so a source of another type throws
            // InvalidCastException, and a null target throws NullReferenceException on the
            // property read. The null setter argument makes the descriptor read-only.
            foi = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Name",
                target => ((global::MelroLix.Desktop.ViewModels.HeatRow)target).Name,
                null,
                typeof(string));
            return foi;
        }

        /// <summary>
        /// Returns the descriptor for HeatRow.Cells, typed as List&lt;IBrush&gt;. It is read-only,
        /// so a binding can read the list reference but cannot replace it.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lib()
        {
            if (foj != null)
                return foj;

            // The declared type is the concrete List<IBrush>, which matches what the getter
            // returns for this path.
            foj = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Cells",
                target => ((global::MelroLix.Desktop.ViewModels.HeatRow)target).Cells,
                null,
                typeof(global::System.Collections.Generic.List<global::Avalonia.Media.IBrush>));
            return foj;
        }

        /// <summary>
        /// Returns the read-only descriptor for PriceWatchViewModel.Ratio, a string. It follows the
        /// same build-once pattern, with fok as its cache field.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lid()
        {
            if (fok != null)
                return fok;

            fok = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Ratio",
                target => ((global::MelroLix.Desktop.ViewModels.PriceWatchViewModel)target).Ratio,
                null,
                typeof(string));
            return fok;
        }

        /// <summary>
        /// Returns the descriptor for PurchaseDetailViewModel.BackCommand. A binding only reads the
        /// command object, and the bound control is what invokes it, so no setter is supplied.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lif()
        {
            if (fol != null)
                return fol;

            fol = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "BackCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).BackCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
            return fol;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDetailViewModel.Title, cached in fom.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lih()
        {
            if (fom != null)
                return fom;

            fom = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Title",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).Title,
                null,
                typeof(string));
            return fom;
        }

        /// <summary>
        /// Returns the descriptor for PurchaseDetailViewModel.P, one of the writable entries, so a
        /// binding can both read and assign the PurchaseDto.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lik()
        {
            if (fon != null)
                return fon;

            // The setter casts the incoming value to PurchaseDto. A value of any other type throws
            // InvalidCastException, while null passes the cast and sets P to null.
            fon = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "P",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).P,
                (target, value) => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).P = (global::MelroLix.Contracts.PurchaseDto)value,
                typeof(global::MelroLix.Contracts.PurchaseDto));
            return fon;
        }

        /// <summary>
        /// Returns the descriptor for PurchaseDto.Status. Its target type is the type that lik
        /// declares for P, so a path that reads P and then Status can pass from one descriptor to
        /// the other.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lin()
        {
            if (foo != null)
                return foo;

            // The string setter accepts null, because a reference-type cast of null succeeds and
            // simply stores null in Status.
            foo = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Status",
                target => ((global::MelroLix.Contracts.PurchaseDto)target).Status,
                (target, value) => ((global::MelroLix.Contracts.PurchaseDto)target).Status = (string)value,
                typeof(string));
            return foo;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDetailViewModel.BadgeText. It is separate
        /// from lkz, which reads BadgeText on ReturnRowVm, and each getter casts only to its own
        /// type.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lip()
        {
            if (fop != null)
                return fop;

            fop = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "BadgeText",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).BadgeText,
                null,
                typeof(string));
            return fop;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDetailViewModel.Info, cached in foq.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lir()
        {
            if (foq != null)
                return foq;

            foq = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Info",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).Info,
                null,
                typeof(string));
            return foq;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDetailViewModel.Who, cached in fos.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lit()
        {
            if (fos != null)
                return fos;

            fos = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Who",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).Who,
                null,
                typeof(string));
            return fos;
        }

        /// <summary>
        /// Returns the descriptor for PurchaseDetailViewModel.PrintCommand, declared as
        /// IAsyncRelayCommand. It differs from llq, which reads PrintCommand on
        /// PurchaseInvoiceViewModel.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo liv()
        {
            if (fot != null)
                return fot;

            fot = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "PrintCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).PrintCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
            return fot;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDetailViewModel.ReturnCommand, an
        /// IRelayCommand.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lix()
        {
            if (fou != null)
                return fou;

            fou = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "ReturnCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).ReturnCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
            return fou;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDetailViewModel.CanReturn. The getter boxes
        /// the bool into an object for the binding.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo liz()
        {
            if (fov != null)
                return fov;

            fov = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "CanReturn",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).CanReturn,
                null,
                typeof(bool));
            return fov;
        }

        /// <summary>
        /// Returns the descriptor for PurchaseDto.Lines, which a binding can read and replace.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo ljc()
        {
            if (fow != null)
                return fow;

            // The setter cast needs an actual List<PurchaseLineDto>, or a subclass of it. Another
            // collection type, such as an array of PurchaseLineDto, throws InvalidCastException.
            fow = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Lines",
                target => ((global::MelroLix.Contracts.PurchaseDto)target).Lines,
                (target, value) => ((global::MelroLix.Contracts.PurchaseDto)target).Lines = (global::System.Collections.Generic.List<global::MelroLix.Contracts.PurchaseLineDto>)value,
                typeof(global::System.Collections.Generic.List<global::MelroLix.Contracts.PurchaseLineDto>));
            return fow;
        }

        /// <summary>
        /// Returns the writable descriptor for PurchaseLineDto.ItemName. PurchaseLineDto is the
        /// element type of the Lines list described by ljc.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo ljf()
        {
            if (fox != null)
                return fox;

            fox = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "ItemName",
                target => ((global::MelroLix.Contracts.PurchaseLineDto)target).ItemName,
                (target, value) => ((global::MelroLix.Contracts.PurchaseLineDto)target).ItemName = (string)value,
                typeof(string));
            return fox;
        }

        /// <summary>
        /// Returns the writable descriptor for PurchaseLineDto.Quantity, declared as int.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lji()
        {
            if (foy != null)
                return foy;

            // The setter unboxes the value to int, and unboxing needs an exact boxed int. A boxed
            // 5L (long) throws InvalidCastException, and null throws NullReferenceException.
            foy = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Quantity",
                target => ((global::MelroLix.Contracts.PurchaseLineDto)target).Quantity,
                (target, value) => ((global::MelroLix.Contracts.PurchaseLineDto)target).Quantity = (int)value,
                typeof(int));
            return foy;
        }

        /// <summary>
        /// Returns the writable descriptor for PurchaseLineDto.UnitCost, declared as decimal.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo ljl()
        {
            if (foz != null)
                return foz;

            // Unboxing to decimal needs a boxed decimal. A boxed double 2.5 throws
            // InvalidCastException even though the number fits, so any conversion has to happen
            // before the value reaches this setter.
            foz = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "UnitCost",
                target => ((global::MelroLix.Contracts.PurchaseLineDto)target).UnitCost,
                (target, value) => ((global::MelroLix.Contracts.PurchaseLineDto)target).UnitCost = (decimal)value,
                typeof(decimal));
            return foz;
        }

        /// <summary>
        /// Returns the writable descriptor for PurchaseLineDto.LandedCost. It has the same decimal
        /// unboxing rule as ljl.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo ljo()
        {
            if (fpa != null)
                return fpa;

            fpa = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "LandedCost",
                target => ((global::MelroLix.Contracts.PurchaseLineDto)target).LandedCost,
                (target, value) => ((global::MelroLix.Contracts.PurchaseLineDto)target).LandedCost = (decimal)value,
                typeof(decimal));
            return fpa;
        }

        /// <summary>
        /// Returns the writable descriptor for PurchaseLineDto.Serials, a List&lt;string&gt;. The
        /// setter replaces the whole list reference and does not edit the existing list's items.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo ljr()
        {
            if (fpb != null)
                return fpb;

            fpb = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Serials",
                target => ((global::MelroLix.Contracts.PurchaseLineDto)target).Serials,
                (target, value) => ((global::MelroLix.Contracts.PurchaseLineDto)target).Serials = (global::System.Collections.Generic.List<string>)value,
                typeof(global::System.Collections.Generic.List<string>));
            return fpb;
        }

        /// <summary>
        /// Returns the writable decimal descriptor for PurchaseDto.Total. The setter needs a boxed
        /// decimal, as in ljl.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lju()
        {
            if (fpc != null)
                return fpc;

            fpc = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Total",
                target => ((global::MelroLix.Contracts.PurchaseDto)target).Total,
                (target, value) => ((global::MelroLix.Contracts.PurchaseDto)target).Total = (decimal)value,
                typeof(decimal));
            return fpc;
        }

        /// <summary>
        /// Returns the writable decimal descriptor for PurchaseDto.GoodsTotal, cached in fpd.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo ljx()
        {
            if (fpd != null)
                return fpd;

            fpd = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "GoodsTotal",
                target => ((global::MelroLix.Contracts.PurchaseDto)target).GoodsTotal,
                (target, value) => ((global::MelroLix.Contracts.PurchaseDto)target).GoodsTotal = (decimal)value,
                typeof(decimal));
            return fpd;
        }

        /// <summary>
        /// Returns the writable decimal descriptor for PurchaseDto.TransportCost, cached in fpe.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lka()
        {
            if (fpe != null)
                return fpe;

            fpe = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "TransportCost",
                target => ((global::MelroLix.Contracts.PurchaseDto)target).TransportCost,
                (target, value) => ((global::MelroLix.Contracts.PurchaseDto)target).TransportCost = (decimal)value,
                typeof(decimal));
            return fpe;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDetailViewModel.ItemsText, a string.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lkc()
        {
            if (fpf != null)
                return fpf;

            fpf = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "ItemsText",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).ItemsText,
                null,
                typeof(string));
            return fpf;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDetailViewModel.PiecesText. lkt describes a
        /// property with the same name on ReturnRowVm, and the two are not interchangeable because
        /// each getter casts to a different type.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lke()
        {
            if (fpg != null)
                return fpg;

            fpg = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "PiecesText",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).PiecesText,
                null,
                typeof(string));
            return fpg;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDetailViewModel.HasReturns, a bool.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lkg()
        {
            if (fph != null)
                return fph;

            fph = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "HasReturns",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).HasReturns,
                null,
                typeof(bool));
            return fph;
        }

        /// <summary>
        /// Returns the descriptor for PurchaseDetailViewModel.Returns, an
        /// ObservableCollection&lt;ReturnRowVm&gt;. Bindings can watch the collection's own change
        /// notifications, but they cannot assign a new collection through this descriptor.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lki()
        {
            if (fpi != null)
                return fpi;

            fpi = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Returns",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).Returns,
                null,
                typeof(global::System.Collections.ObjectModel.ObservableCollection<global::MelroLix.Desktop.ViewModels.ReturnRowVm>));
            return fpi;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDetailViewModel.OpenReturnCommand. Its
        /// declared type is IRelayCommand&lt;ReturnRowVm&gt;, so the command parameter is typed as
        /// a return row.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lkk()
        {
            if (fpj != null)
                return fpj;

            fpj = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "OpenReturnCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDetailViewModel)target).OpenReturnCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand<global::MelroLix.Desktop.ViewModels.ReturnRowVm>));
            return fpj;
        }

        /// <summary>
        /// Returns the read-only descriptor for ReturnRowVm.R, which yields the PurchaseReturnDto
        /// that the row wraps.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lkm()
        {
            if (fpk != null)
                return fpk;

            fpk = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "R",
                target => ((global::MelroLix.Desktop.ViewModels.ReturnRowVm)target).R,
                null,
                typeof(global::MelroLix.Contracts.PurchaseReturnDto));
            return fpk;
        }

        /// <summary>
        /// Returns the writable descriptor for PurchaseReturnDto.No. It is distinct from llj, which
        /// reads and writes No on PurchaseDraft.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lkp()
        {
            if (fpl != null)
                return fpl;

            // The setter casts the value to string, so a non-string value throws
            // InvalidCastException and null clears No.
            fpl = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "No",
                target => ((global::MelroLix.Contracts.PurchaseReturnDto)target).No,
                (target, value) => ((global::MelroLix.Contracts.PurchaseReturnDto)target).No = (string)value,
                typeof(string));
            return fpl;
        }

        /// <summary>
        /// Returns the read-only descriptor for ReturnRowVm.DateText, cached in fpm.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lkr()
        {
            if (fpm != null)
                return fpm;

            fpm = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "DateText",
                target => ((global::MelroLix.Desktop.ViewModels.ReturnRowVm)target).DateText,
                null,
                typeof(string));
            return fpm;
        }

        /// <summary>
        /// Returns the read-only descriptor for ReturnRowVm.PiecesText. It is separate from lke,
        /// and its cache field is fpn.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lkt()
        {
            if (fpn != null)
                return fpn;

            fpn = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "PiecesText",
                target => ((global::MelroLix.Desktop.ViewModels.ReturnRowVm)target).PiecesText,
                null,
                typeof(string));
            return fpn;
        }

        /// <summary>
        /// Returns the read-only descriptor for ReturnRowVm.TotalText, cached in fpo.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lkv()
        {
            if (fpo != null)
                return fpo;

            fpo = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "TotalText",
                target => ((global::MelroLix.Desktop.ViewModels.ReturnRowVm)target).TotalText,
                null,
                typeof(string));
            return fpo;
        }

        /// <summary>
        /// Returns the read-only descriptor for ReturnRowVm.BadgeStatus, a string.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lkx()
        {
            if (fpp != null)
                return fpp;

            fpp = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "BadgeStatus",
                target => ((global::MelroLix.Desktop.ViewModels.ReturnRowVm)target).BadgeStatus,
                null,
                typeof(string));
            return fpp;
        }

        /// <summary>
        /// Returns the read-only descriptor for ReturnRowVm.BadgeText. It is separate from lip,
        /// which reads BadgeText on PurchaseDetailViewModel.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lkz()
        {
            if (fpq != null)
                return fpq;

            fpq = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "BadgeText",
                target => ((global::MelroLix.Desktop.ViewModels.ReturnRowVm)target).BadgeText,
                null,
                typeof(string));
            return fpq;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseInvoiceViewModel.BackToListCommand, an
        /// IRelayCommand.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo llb()
        {
            if (fpr != null)
                return fpr;

            fpr = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "BackToListCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).BackToListCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
            return fpr;
        }

        /// <summary>
        /// Returns the writable descriptor for PurchaseInvoiceViewModel.Current, the PurchaseDraft
        /// in use.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lle()
        {
            if (fps != null)
                return fps;

            // The setter casts the value to PurchaseDraft. An object of any other type throws
            // InvalidCastException, and null assigns null to Current.
            fps = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Current",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).Current,
                (target, value) => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).Current = (global::MelroLix.Desktop.ViewModels.PurchaseDraft)value,
                typeof(global::MelroLix.Desktop.ViewModels.PurchaseDraft));
            return fps;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDraft.StatusText. Its target type matches
        /// what lle declares for Current, so it can follow that descriptor in a path.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo llg()
        {
            if (fpt != null)
                return fpt;

            fpt = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "StatusText",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDraft)target).StatusText,
                null,
                typeof(string));
            return fpt;
        }

        /// <summary>
        /// Returns the writable descriptor for PurchaseDraft.No, cached in fpu and kept apart from
        /// lkp's No on PurchaseReturnDto.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo llj()
        {
            if (fpu != null)
                return fpu;

            fpu = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "No",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDraft)target).No,
                (target, value) => ((global::MelroLix.Desktop.ViewModels.PurchaseDraft)target).No = (string)value,
                typeof(string));
            return fpu;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseInvoiceViewModel.AllDraftsCommand.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lll()
        {
            if (fpv != null)
                return fpv;

            fpv = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "AllDraftsCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).AllDraftsCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
            return fpv;
        }

        /// <summary>
        /// Returns the writable int descriptor for PurchaseInvoiceViewModel.DraftsCount.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo llo()
        {
            if (fpw != null)
                return fpw;

            // As in lji, the setter needs a boxed int, and null or a boxed value of another
            // numeric type throws.
            fpw = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "DraftsCount",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).DraftsCount,
                (target, value) => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).DraftsCount = (int)value,
                typeof(int));
            return fpw;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseInvoiceViewModel.PrintCommand. It is
        /// separate from liv, and its cache field is fpx.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo llq()
        {
            if (fpx != null)
                return fpx;

            fpx = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "PrintCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).PrintCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
            return fpx;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseInvoiceViewModel.Tabs, the
        /// ObservableCollection of PurchaseDraft items that the other PurchaseDraft descriptors
        /// read from.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lls()
        {
            if (fpy != null)
                return fpy;

            fpy = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Tabs",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).Tabs,
                null,
                typeof(global::System.Collections.ObjectModel.ObservableCollection<global::MelroLix.Desktop.ViewModels.PurchaseDraft>));
            return fpy;
        }

        /// <summary>
        /// Returns the writable descriptor for PurchaseDraft.IsCurrent, declared as bool.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo llv()
        {
            if (fpz != null)
                return fpz;

            // The setter unboxes the value to bool, so a null value throws NullReferenceException
            // rather than being treated as false.
            fpz = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "IsCurrent",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDraft)target).IsCurrent,
                (target, value) => ((global::MelroLix.Desktop.ViewModels.PurchaseDraft)target).IsCurrent = (bool)value,
                typeof(bool));
            return fpz;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseInvoiceViewModel.SelectTabCommand. Its
        /// parameter type is PurchaseDraft, so it takes the tab to select.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo llx()
        {
            if (fqa != null)
                return fqa;

            fqa = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "SelectTabCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).SelectTabCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand<global::MelroLix.Desktop.ViewModels.PurchaseDraft>));
            return fqa;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDraft.TabDot, declared as IBrush rather
        /// than as a concrete brush type.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo llz()
        {
            if (fqb != null)
                return fqb;

            fqb = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "TabDot",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDraft)target).TabDot,
                null,
                typeof(global::Avalonia.Media.IBrush));
            return fqb;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDraft.TabTitle, cached in fqc.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lmb()
        {
            if (fqc != null)
                return fqc;

            fqc = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "TabTitle",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDraft)target).TabTitle,
                null,
                typeof(string));
            return fqc;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDraft.TabSub, cached in fqd.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lmd()
        {
            if (fqd != null)
                return fqd;

            fqd = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "TabSub",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDraft)target).TabSub,
                null,
                typeof(string));
            return fqd;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseInvoiceViewModel.CloseTabCommand. It is
        /// declared as IAsyncRelayCommand&lt;PurchaseDraft&gt;, so closing a tab receives the draft
        /// as its parameter and runs asynchronously.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lmf()
        {
            if (fqe != null)
                return fqe;

            fqe = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "CloseTabCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).CloseTabCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand<global::MelroLix.Desktop.ViewModels.PurchaseDraft>));
            return fqe;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseInvoiceViewModel.NewTabCommand, cached in
        /// fqf.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lmh()
        {
            if (fqf != null)
                return fqf;

            fqf = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "NewTabCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).NewTabCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
            return fqf;
        }

        /// <summary>
        /// Returns the writable string descriptor for PurchaseInvoiceViewModel.Toast. The setter
        /// accepts null.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lmk()
        {
            if (fqg != null)
                return fqg;

            fqg = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "Toast",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).Toast,
                (target, value) => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).Toast = (string)value,
                typeof(string));
            return fqg;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseInvoiceViewModel.HasClosing, a bool.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lmm()
        {
            if (fqh != null)
                return fqh;

            fqh = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "HasClosing",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).HasClosing,
                null,
                typeof(bool));
            return fqh;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseInvoiceViewModel.KeepOpenCommand, cached in
        /// fqi.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lmo()
        {
            if (fqi != null)
                return fqi;

            fqi = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "KeepOpenCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).KeepOpenCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
            return fqi;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseInvoiceViewModel.CloseAnywayCommand, cached
        /// in fqj.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lmq()
        {
            if (fqj != null)
                return fqj;

            fqj = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "CloseAnywayCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).CloseAnywayCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
            return fqj;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseInvoiceViewModel.ToggleSupplierCommand,
        /// cached in fqk.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lms()
        {
            if (fqk != null)
                return fqk;

            fqk = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "ToggleSupplierCommand",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseInvoiceViewModel)target).ToggleSupplierCommand,
                null,
                typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
            return fqk;
        }

        /// <summary>
        /// Returns the read-only descriptor for PurchaseDraft.SupplierBalanceText, the last entry
        /// built with the cached ClrPropertyInfo pattern.
        /// </summary>
        public static global::Avalonia.Data.Core.IPropertyInfo lmu()
        {
            if (fql != null)
                return fql;

            fql = new global::Avalonia.Data.Core.ClrPropertyInfo(
                "SupplierBalanceText",
                target => ((global::MelroLix.Desktop.ViewModels.PurchaseDraft)target).SupplierBalanceText,
                null,
                typeof(string));
            return fql;
        }

        /// <summary>
        /// Reads PurchaseDraft.SupplierRef from a target passed as object. It has the object-in,
        /// object-out shape of a getter delegate and caches no descriptor, so nothing is allocated.
        /// A target that is not a PurchaseDraft throws InvalidCastException.
        /// </summary>
        private static object lmv(object target)
        {
            return ((global::MelroLix.Desktop.ViewModels.PurchaseDraft)target).SupplierRef;
        }

        /// <summary>
        /// Writes PurchaseDraft.SupplierRef and pairs with lmv as the setter half. The value is
        /// cast to string, so null clears the reference and any other type throws
        /// InvalidCastException before the target is touched.
        /// </summary>
        private static void lmw(object target, object value)
        {
            ((global::MelroLix.Desktop.ViewModels.PurchaseDraft)target).SupplierRef = (string)value;
        }
    }
}
#pragma warning restore 1591
