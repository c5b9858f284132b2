/*
 * Completes a wrapped TaskCompletionSource at most once, then drops it so IsDismissed becomes
 * true.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Core.FE.XAM.Services.Abstractions.Interfaces;

namespace Core.FE.XAM.Services.Abstractions;

public sealed class DismissToken<T>(
  [DisallowNull]
  TaskCompletionSource<T> tcs) : IDismissToken<T>
{
  [AllowNull]
  private TaskCompletionSource<T> _tcs = tcs;

  [MemberNotNullWhen(returnValue: false, nameof(_tcs))]
  public bool IsDismissed => _tcs is null;

  public void SetResult(
    T result)
  {
    var tcs = _tcs;

    if (tcs is null)
    {
      return;
    }

    lock (tcs)
    {
      // Checked again inside the lock so that a concurrent second call returns instead of setting
      // the result again.
      if (_tcs is null)
      {
        return;
      }

      _tcs.SetResult(result);

      _tcs = null;
    }
  }
}
