using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

/// <summary>دلو في عرض الأقساط المتأخرة.</summary>
public record BucketChip(LateBucket B, bool Selected)
{
    public string Amount => Fmt.Short(B.Amount) + " DA";
}

/// <summary>بطاقة مرحلة في سلم القضايا.</summary>
public record StageChip(string Key, string Label, int Count, bool Selected);

/// <summary>خيار محل في شاشة الحضور.</summary>
public record ShopFilter(Guid? Id, string Name, int Present, int Staff, bool Selected)
{
    /// <summary>
    /// Present over staff, e.g. 7 present of 9 staff shows "7/9".
    /// </summary>
    public string Count => $"{Present}/{Staff}";
}
