/*
 * Runs a possibly null ICommand only when CanExecute returns true, and returns whether Execute was
 * called.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace Core.FE.XAM.Extensions;

public static class CommandExtensions
{
  public static bool TryExecuteCommand(
    [AllowNull]
    this ICommand command)
  {
    // A null command makes this comparison null rather than true, so the method returns false.
    if (command?.CanExecute(null) != true)
    {
      return false;
    }

    command.Execute(null);

    return true;
  }

  public static bool TryExecuteCommand<T>(
    [AllowNull]
    this ICommand command,
    T parameter)
  {
    if (command?.CanExecute(parameter) != true)
    {
      return false;
    }

    command.Execute(parameter);

    return true;
  }
}
