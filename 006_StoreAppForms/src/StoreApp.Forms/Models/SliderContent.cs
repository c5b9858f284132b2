/*
 * Pairs optional text with an optional arbitrary object; both default to null.
 */
namespace StoreApp.Forms.Models;

public sealed class SliderContent
{
    public string? Content { get; set; }

    public object? Item { get; set; }
}
