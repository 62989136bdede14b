/*
 * Describes a shop by id, name, code and optional Wilaya, plus the AllowOrderWithoutStatement
 * flag, which is the only field ShopSettingsRequest carries.
 */
using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

public class ShopDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    public string? Wilaya { get; set; }
    public bool AllowOrderWithoutStatement { get; set; }
}

public class ShopSettingsRequest
{
    public bool AllowOrderWithoutStatement { get; set; }
}
