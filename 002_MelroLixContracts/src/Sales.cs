using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

public class PriceDto
{
    public int Months { get; set; }
    public decimal Price { get; set; }
}

/// A saleable item with its prices for the asked shop.
public class ItemDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    /// Arabic category name (تبريد, مطبخ, تلفاز, هواتف, حواسيب ... pick the icon).
    public string? Category { get; set; }
    public bool TracksSerial { get; set; }
    /// 0 when the item has no cash price.
    public decimal CashPrice { get; set; }
    /// One price per instalment duration.
    public List<PriceDto> Prices { get; set; } = new();
}

public class NewItemInfo
{
    public string SuggestedCode { get; set; } = "";
    public List<string> Brands { get; set; } = new();
    public List<string> Categories { get; set; } = new();
}

public class CreateItemRequest
{
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    public string Barcode { get; set; } = "";
    public string Brand { get; set; } = "";
    public string Category { get; set; } = "";
    public bool TracksSerial { get; set; }
}

/// A sale order as sent for preview, draft save or submit.
public class CreateOrderRequest
{
    public Guid CustomerAccountId { get; set; }
    public Guid ShopId { get; set; }
    /// 0 for a cash sale.
    public int Months { get; set; }
    public decimal DownPayment { get; set; }
    /// Cash | Ccp | General | Agreement
    public string Plan { get; set; } = "";
    public Guid? AgreementId { get; set; }
    /// Direct | Intermediary (null for cash)
    public string? Referral { get; set; }
    public string? IntermediaryFirstName { get; set; }
    public string? IntermediaryLastName { get; set; }
    public string? IntermediaryRelation { get; set; }
    public List<OrderLineRequest> Lines { get; set; } = new();
    /// True keeps the order as a draft.
    public bool Draft { get; set; }
}

public class OrderLineRequest
{
    public Guid ItemId { get; set; }
    public int Quantity { get; set; }
    public string? Serial { get; set; }
}

/// One action card of a deduction month.
public class DeductionActionDto
{
    /// finished | nodebt | noorder (others: generic question)
    public string Key { get; set; } = "";
    public int Count { get; set; }
    /// Colour tone; "late" marks the card urgent.
    public string Tone { get; set; } = "";
    public string Title { get; set; } = "";
    public string Subtitle { get; set; } = "";
    public string Detail { get; set; } = "";
    public string ActionLabel { get; set; } = "";
}

/// A customer listed behind a deduction action card.
public class DeductionActionItem
{
    public Guid CustomerAccountId { get; set; }
    public string FullName { get; set; } = "";
    public string AccountNo { get; set; } = "";
    public string DeductionAccountNumber { get; set; } = "";
    public string Reference { get; set; } = "";
    public decimal Amount { get; set; }
    public string Note { get; set; } = "";
}
