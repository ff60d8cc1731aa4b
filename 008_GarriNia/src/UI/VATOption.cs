/*
 * Immutable VAT choice: name, rate, category code and whether an exemption reason is required.
 */
namespace GarriNia.UI;

public sealed record VATOption
{
    public required string DisplayName { get; init; }
    public decimal Rate { get; init; }
    public required string CategoryCode { get; init; }
    public bool RequiresExemptionReason { get; init; }
}
