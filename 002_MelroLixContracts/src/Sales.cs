using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

public class PriceDto
{
    public int Months { get; set; }
    public decimal Price { get; set; }
}
