/*
 * Contract for a one-shot result handle that reports whether it was dismissed.
 */
namespace Core.FE.XAM.Services.Abstractions.Interfaces;

public interface IDismissToken<T>
{
  bool IsDismissed { get; }
  void SetResult(T result);
}
