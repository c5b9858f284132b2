/*
 * Carries a single boolean Status as the whole response.
 */
namespace PrinoTec.Shared.Models.OnlineStore;

public sealed class ResultDto {
    public bool Status { get; set; }
}
