using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

public class CustomerDocDto
{
    public Guid Id { get; set; }
    public string Kind { get; set; } = "";
    public string FileName { get; set; } = "";
    public string ContentType { get; set; } = "";
    public long Size { get; set; }
    public DateTimeOffset UploadedAt { get; set; }
    public string? UploadedBy { get; set; }
}
