using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

/// Asks for a printable page of a document.
public class PrintLinkRequest
{
    /// statement | invoice | schedule | purchase | supplier | aftersale | voucher | calls
    public string Kind { get; set; } = "";
    /// Guid.Empty for "calls" (the late follow-up list).
    public Guid Id { get; set; }
    /// The list filters for "calls", as a query string.
    public string? Query { get; set; }
}

public class PrintLink
{
    public string Url { get; set; } = "";
}

/// Body of an approve / reject / cancel.
public class DecisionRequest
{
    public string? Note { get; set; }
    /// Orders only: whether the proposed discount is granted.
    public bool? AcceptDiscount { get; set; }
}

/// The company's setup lists.
public class SetupBundle
{
    public List<ShopDto> Shops { get; set; } = new();
    public SaleSettingsDto Sale { get; set; } = new();
    /// Active agreements only.
    public List<AgreementOption> Agreements { get; set; } = new();
    public List<LookupDto> Lookups { get; set; } = new();
    public List<PostalAccountDto> PostalAccounts { get; set; } = new();
}

public class LookupDto
{
    public Guid Id { get; set; }
    /// employer | area
    public string Kind { get; set; } = "";
    public string Name { get; set; } = "";
}

public class PostalAccountDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
}

/// Late customers of one reason.
public class LateReasonCount
{
    /// Same keys as LateReasonDto.Key.
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public int Count { get; set; }
    public decimal Amount { get; set; }
    /// customer | company | post (others: shop)
    public string WhoKind { get; set; } = "";
}

/// Late amount of one age bucket.
public class LateBucket
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public int Count { get; set; }
    public decimal Amount { get; set; }
}
