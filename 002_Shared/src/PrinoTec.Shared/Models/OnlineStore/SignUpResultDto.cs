/*
 * A sign-up response: an id, an acceptance flag, error text and number, and a validation time.
 */
namespace PrinoTec.Shared.Models.OnlineStore;

public sealed class SignUpResultDto {
    public long Id { get; set; }

    public bool IsAccept { get; set; }

    public string? Error { get; set; }

    public int ErrorNumber { get; set; }

    public int ValidationTime { get; set; }
}
