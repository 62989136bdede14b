/*
 * Defines the data shapes for stock, transfers, desk stocktakes, suppliers, purchases and purchase
 * returns, with no logic of their own. Every non-nullable string, list and nested object property
 * starts initialised, so a new instance has no null there, and optional values are declared
 * nullable. Display types nest: a stock page holds items that hold per-warehouse counts, and a
 * returnable purchase holds lines that hold single pieces. Requests refer back to shown objects by
 * Guid: unit ids for transfers and returns, stocktake line ids for count saves, and purchase line
 * ids for return lines. PurchaseLineDto serves both to show a purchase and, inside
 * SavePurchaseRequest, to save one.
 */
using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

// ------------------------------------------------------------------ stock

public class WarehouseDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string ShopName { get; set; } = "";
}

/// The stock page. With pageSize=0 only Warehouses and Categories are filled.
public class StockOverview
{
    /// <summary>
    /// When only Warehouses and Categories are filled (the pageSize=0 case), these totals keep
    /// their default 0, so a zero here does not by itself mean the stock is empty.
    /// </summary>
    public int TotalUnits { get; set; }
    public decimal TotalValue { get; set; }
    public int LowCount { get; set; }
    public int InTransit { get; set; }
    public int Held { get; set; }
    /// <summary>
    /// Items holds one page of the matches while TotalItems counts all of them, so the number of
    /// pages is TotalItems divided by the page size, rounded up; for example, 45 matches at 20 a
    /// page gives 3 pages.
    /// </summary>
    public List<StockItemDto> Items { get; set; } = new();
    public int Page { get; set; }
    public int TotalItems { get; set; }
    public List<WarehouseDto> Warehouses { get; set; } = new();
    public List<string> Categories { get; set; } = new();
}

public class StockItemDto
{
    public Guid ItemId { get; set; }
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    public string Category { get; set; } = "";
    public decimal CashPrice { get; set; }
    public decimal Price12 { get; set; }
    public int Available { get; set; }
    public int InTransit { get; set; }
    public int Held { get; set; }
    public int SoldMonth { get; set; }
    /// A StatusBadge key for the stock level.
    public string Status { get; set; } = "";
    /// The stock level in words, shown on the badge.
    public string StatusText { get; set; } = "";
    /// The warehouses that hold the most units.
    public List<WarehouseQty> Top { get; set; } = new();
}

/// <summary>
/// Carries the warehouse by name only, not by id, so an entry can be matched to a WarehouseDto only
/// through its Name text.
/// </summary>
public class WarehouseQty
{
    public string Name { get; set; } = "";
    public int Qty { get; set; }
}

/// One physical unit of stock.
public class StockUnitDto
{
    /// <summary>
    /// This Id is what a transfer's UnitIds list holds, so a transfer picks single units rather
    /// than item quantities.
    /// </summary>
    public Guid Id { get; set; }
    public string ItemName { get; set; } = "";
    /// <summary>
    /// Receiving a transfer matches units by this Serial, because ReceiveTransferRequest sends
    /// serials, not ids.
    /// </summary>
    public string Serial { get; set; } = "";
    public string Warehouse { get; set; } = "";
    /// InStock | Sold | Lost | …
    public string Status { get; set; } = "";
    /// yyyy-MM-dd
    public string EnteredOn { get; set; } = "";
    /// <summary>
    /// Null when the unit is not reserved for anyone.
    /// </summary>
    public string? ReservedFor { get; set; }
}

// ------------------------------------------------------------------ transfers

public class TransferDto
{
    public Guid Id { get; set; }
    public string No { get; set; } = "";
    /// Sent | Received | Cancelled
    public string Status { get; set; } = "";
    public string From { get; set; } = "";
    public string To { get; set; } = "";
    /// <summary>
    /// Units minus ReceivedUnits is what is still on the way; for example, 10 sent and 7 received
    /// leaves 3, and those 3 are what an empty ReceiveTransferRequest takes in.
    /// </summary>
    public int Units { get; set; }
    public int ReceivedUnits { get; set; }
    public string Note { get; set; } = "";
    public string SentBy { get; set; } = "";
    /// <summary>
    /// A DateTimeOffset rather than the yyyy-MM-dd text used elsewhere, so the time of day and the
    /// offset are kept.
    /// </summary>
    public DateTimeOffset SentAt { get; set; }
    /// <summary>
    /// Reuses StockUnitDto, so each line is one physical unit with its serial.
    /// </summary>
    public List<StockUnitDto> Lines { get; set; } = new();
}

public class CreateTransferRequest
{
    public Guid FromWarehouseId { get; set; }
    public Guid ToWarehouseId { get; set; }
    public string Note { get; set; } = "";
    public List<Guid> UnitIds { get; set; } = new();
}

/// The scanned serials; an empty list receives everything still on the way.
public class ReceiveTransferRequest
{
    /// <summary>
    /// The list starts empty, so a request that never sets Serials takes the receive-everything
    /// path.
    /// </summary>
    public List<string> Serials { get; set; } = new();
}

// ------------------------------------------------------------------ stocktakes (desk counts)

public class StocktakeDto
{
    public Guid Id { get; set; }
    public string No { get; set; } = "";
    /// Open | Approved
    public string Status { get; set; } = "";
    public string Warehouse { get; set; } = "";
    public int Missing { get; set; }
    public int Extra { get; set; }
    public List<StocktakeLineDto> Lines { get; set; } = new();
}

public class StocktakeLineDto
{
    public Guid Id { get; set; }
    public string ItemName { get; set; } = "";
    public string Code { get; set; } = "";
    public int Expected { get; set; }
    /// <summary>
    /// Nullable, so a line with no count entered can be told apart from one counted as 0.
    /// </summary>
    public int? Counted { get; set; }
}

/// Starts a desk stocktake of a warehouse.
public class CreateCountRequest
{
    public Guid WarehouseId { get; set; }
}

public class SaveCountRequest
{
    public List<CountLineRequest> Lines { get; set; } = new();
}

public class CountLineRequest
{
    /// <summary>
    /// A StocktakeLineDto.Id from the stocktake being saved.
    /// </summary>
    public Guid LineId { get; set; }
    /// <summary>
    /// A plain int, so every line sent in a save carries a number, and 0 is a real count.
    /// </summary>
    public int Counted { get; set; }
}

// ------------------------------------------------------------------ suppliers

public class SupplierDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    /// <summary>
    /// Phone, Address, Rc, Nif and Category are nullable here but plain strings in
    /// SaveSupplierRequest, so the request cannot send null and an unset field goes as empty text.
    /// </summary>
    public string? Phone { get; set; }
    public string? Address { get; set; }
    public string? Rc { get; set; }
    public string? Nif { get; set; }
    public string? Category { get; set; }
    /// What is owed to the supplier.
    public decimal Balance { get; set; }
    /// yyyy-MM-dd
    public string? LastPurchase { get; set; }
    public decimal PurchasedYear { get; set; }
    public decimal PaidYear { get; set; }
}

/// A supplier's statement, one page of its moves.
public class SupplierFile
{
    public SupplierDto Supplier { get; set; } = new();
    public int PurchasesCount { get; set; }
    public int ReturnsCount { get; set; }
    public int PaymentsCount { get; set; }
    public List<SupplierMove> Moves { get; set; } = new();
    public int Page { get; set; }
    /// <summary>
    /// Moves holds only the current page, while MovesTotal counts the moves on every page.
    /// </summary>
    public int MovesTotal { get; set; }
}

public class SupplierMove
{
    /// yyyy-MM-dd
    public string Date { get; set; } = "";
    /// Purchase | Payment | Return | Opening
    public string Kind { get; set; } = "";
    /// Pending | Approved
    public string Status { get; set; } = "";
    public string No { get; set; } = "";
    /// Carried over from the old system.
    public bool Legacy { get; set; }
    /// The purchase or return behind the move.
    public Guid? DocId { get; set; }
    public decimal Credit { get; set; }
    public decimal Debit { get; set; }
    public decimal Balance { get; set; }
}

public class SaveSupplierRequest
{
    public string Name { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Address { get; set; } = "";
    public string Rc { get; set; } = "";
    public string Nif { get; set; } = "";
    public string Category { get; set; } = "";
    public decimal OpeningBalance { get; set; }
}

// ------------------------------------------------------------------ purchases

public class PurchasesPage
{
    public List<SupplierDto> Suppliers { get; set; } = new();
}

public class PurchaseSummary
{
    public int Drafts { get; set; }
    /// Invoices received this month, and their total.
    public int MonthCount { get; set; }
    public decimal MonthTotal { get; set; }
    /// What is owed to suppliers.
    public decimal Owed { get; set; }
    /// Approved returns this month.
    public decimal ReturnsMonth { get; set; }
}

public class PurchaseRowsPage
{
    public List<PurchaseRow> Items { get; set; } = new();
    /// <summary>
    /// Items is one page; Total counts every matching row.
    /// </summary>
    public int Total { get; set; }
    public decimal Sum { get; set; }
}

public class PurchaseRow
{
    public Guid Id { get; set; }
    public string No { get; set; } = "";
    /// Draft | Approved | Cancelled
    public string Status { get; set; } = "";
    public bool Legacy { get; set; }
    public string SupplierName { get; set; } = "";
    public string? SupplierRef { get; set; }
    /// yyyy-MM-dd
    public string Date { get; set; } = "";
    public int Items { get; set; }
    public int Units { get; set; }
    public decimal Total { get; set; }
    /// Units returned from this invoice.
    public int Returned { get; set; }
    /// Last change of a draft, display text.
    public string? Changed { get; set; }
}

public class PurchaseDto
{
    public Guid Id { get; set; }
    public string No { get; set; } = "";
    /// Draft | Approved | Cancelled
    public string Status { get; set; } = "";
    public Guid SupplierId { get; set; }
    public string SupplierName { get; set; } = "";
    public string? SupplierRef { get; set; }
    /// yyyy-MM-dd
    public string Date { get; set; } = "";
    public Guid WarehouseId { get; set; }
    public string Warehouse { get; set; } = "";
    public decimal TransportCost { get; set; }
    public decimal GoodsTotal { get; set; }
    public decimal Total { get; set; }
    public int Units { get; set; }
    public string? Note { get; set; }
    public string CreatedBy { get; set; } = "";
    public string? ReceivedBy { get; set; }
    public List<PurchaseLineDto> Lines { get; set; } = new();
}

public class PurchaseLineDto
{
    public Guid ItemId { get; set; }
    public string ItemName { get; set; } = "";
    public bool TracksSerial { get; set; }
    public int Quantity { get; set; }
    public decimal UnitCost { get; set; }
    /// Unit cost plus this line's share of the transport.
    public decimal LandedCost { get; set; }
    public List<string> Serials { get; set; } = new();
}

/// Saves a draft, or receives the goods when Receive is set.
public class SavePurchaseRequest
{
    public Guid SupplierId { get; set; }
    /// <summary>
    /// Nullable in PurchaseDto and PurchaseRow but a plain string here, so a purchase without a
    /// supplier reference is sent as empty text.
    /// </summary>
    public string SupplierRef { get; set; } = "";
    /// yyyy-MM-dd
    public string Date { get; set; } = "";
    public Guid WarehouseId { get; set; }
    public decimal TransportCost { get; set; }
    public string Note { get; set; } = "";
    public bool Receive { get; set; }
    /// <summary>
    /// The same PurchaseLineDto that shows a purchase is sent back here, so fields such as ItemName
    /// and LandedCost travel in the request too.
    /// </summary>
    public List<PurchaseLineDto> Lines { get; set; } = new();
}

public class PurchaseItemSearch
{
    public List<PurchaseItemHit> Items { get; set; } = new();
    public int Total { get; set; }
}

public class PurchaseItemHit
{
    public Guid ItemId { get; set; }
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    public string? Barcode { get; set; }
    public bool TracksSerial { get; set; }
    public int InStock { get; set; }
    /// <summary>
    /// Nullable, so an item with no earlier purchase cost can show nothing instead of 0.
    /// </summary>
    public decimal? LastCost { get; set; }
    /// yyyy-MM-dd
    public string? LastDate { get; set; }
    public string? LastSupplier { get; set; }
}

// ------------------------------------------------------------------ purchase returns

public class PurchaseReturnDto
{
    public Guid Id { get; set; }
    public string No { get; set; } = "";
    /// Draft | Approved | Cancelled
    public string Status { get; set; } = "";
    /// <summary>
    /// PurchaseId and PurchaseNo are nullable here, but SavePurchaseReturnRequest.PurchaseId is a
    /// required Guid, so a return without a purchase can be shown but not created through that
    /// request.
    /// </summary>
    public Guid? PurchaseId { get; set; }
    public string? PurchaseNo { get; set; }
    public string SupplierName { get; set; } = "";
    public bool Legacy { get; set; }
    /// yyyy-MM-dd
    public string Date { get; set; } = "";
    public decimal Total { get; set; }
    public string? Reason { get; set; }
    public string? Note { get; set; }
    public List<PurchaseReturnLineDto> Lines { get; set; } = new();
}

public class PurchaseReturnLineDto
{
    /// <summary>
    /// Matches a ReturnableLine.PurchaseLineId of the purchase being returned.
    /// </summary>
    public Guid PurchaseLineId { get; set; }
    public string ItemName { get; set; } = "";
    public decimal LandedCost { get; set; }
    public List<string> Serials { get; set; } = new();
    public int Quantity { get; set; }
    public List<Guid> UnitIds { get; set; } = new();
}

/// A received purchase with what can still be returned from each line.
public class ReturnablePurchase
{
    public Guid PurchaseId { get; set; }
    public string No { get; set; } = "";
    public string SupplierName { get; set; } = "";
    /// yyyy-MM-dd
    public string Date { get; set; } = "";
    public string Warehouse { get; set; } = "";
    public decimal Total { get; set; }
    public decimal TransportCost { get; set; }
    public decimal SupplierBalance { get; set; }
    public List<ReturnableLine> Lines { get; set; } = new();
}

public class ReturnableLine
{
    public Guid PurchaseLineId { get; set; }
    public string ItemName { get; set; } = "";
    public string Code { get; set; } = "";
    public bool TracksSerial { get; set; }
    /// <summary>
    /// Available can be lower than Bought minus Returned, because units that were sold or are
    /// elsewhere (see ReturnPiece.State) are neither returned nor on hand; for example, 10 bought,
    /// 2 returned and 3 sold leaves 5.
    /// </summary>
    public int Bought { get; set; }
    public int Returned { get; set; }
    /// Units of the line still in the warehouse.
    public int Available { get; set; }
    public decimal UnitCost { get; set; }
    public decimal LandedCost { get; set; }
    /// The landed cost of the units not yet returned, summed unit by unit.
    public decimal RestValue { get; set; }
    public List<ReturnPiece> Pieces { get; set; } = new();
}

public class ReturnPiece
{
    /// <summary>
    /// The id that ReturnLineRequest.UnitIds lists when this piece is picked for a return.
    /// </summary>
    public Guid UnitId { get; set; }
    public string Serial { get; set; } = "";
    /// InStock | Returned | Sold | Elsewhere
    public string State { get; set; } = "";
}

public class SavePurchaseReturnRequest
{
    public Guid PurchaseId { get; set; }
    public string Reason { get; set; } = "";
    public string Note { get; set; } = "";
    public bool Approve { get; set; }
    /// yyyy-MM-dd
    public string Date { get; set; } = "";
    public List<ReturnLineRequest> Lines { get; set; } = new();
}

public class ReturnLineRequest
{
    /// <summary>
    /// Names a ReturnableLine.PurchaseLineId of the purchase in
    /// SavePurchaseReturnRequest.PurchaseId.
    /// </summary>
    public Guid PurchaseLineId { get; set; }
    public int Quantity { get; set; }
    public List<Guid> UnitIds { get; set; } = new();
}
