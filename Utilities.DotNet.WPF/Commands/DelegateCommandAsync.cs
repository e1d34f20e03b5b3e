/*
 * Runs an asynchronous delegate as a command and refuses to start it again while a run is still in
 * flight. Execute sets a busy flag, raises CanExecuteChanged, awaits the delegate, then clears the
 * flag and raises the event again, so anything listening can re-read CanExecute.
 */
using System;
using System.Threading.Tasks;

namespace Utilities.DotNet.WPF.Commands;

/// <summary>
/// A command running an asynchronous action; it cannot run again until that action has ended.
/// </summary>
public class DelegateCommandAsync : IDelegateCommand
{
    private readonly Func<Task> m_execute;
    private readonly Func<bool> m_canExecute;
    private bool m_isExecuting;

    public event EventHandler? CanExecuteChanged;

    public DelegateCommandAsync(Func<Task> execute, Func<bool> canExecute)
    {
        m_execute = execute;
        m_canExecute = canExecute;
    }

    public bool CanExecute(object? parameter) => !m_isExecuting && m_canExecute();

    public async void Execute(object? parameter)
    {
        // Execute checks CanExecute itself, so a call that arrives while a run is still in flight
        // returns at once instead of starting a second run.
        if (!CanExecute(parameter))
        {
            return;
        }
        m_isExecuting = true;
        RaiseCanExecuteChanged();
        try
        {
            await m_execute();
        }
        finally
        {
            // The flag is cleared in finally, so an exception from the delegate does not leave the
            // command disabled. The exception still propagates out of the async void method.
            m_isExecuting = false;
            RaiseCanExecuteChanged();
        }
    }

    public void RaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
