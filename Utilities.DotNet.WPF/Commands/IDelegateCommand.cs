using System.Windows.Input;

namespace Utilities.DotNet.WPF.Commands;

/// <summary>
/// A command whose owner tells it when <see cref="ICommand.CanExecute"/> may have changed.
/// </summary>
public interface IDelegateCommand : ICommand
{
    void RaiseCanExecuteChanged();
}
