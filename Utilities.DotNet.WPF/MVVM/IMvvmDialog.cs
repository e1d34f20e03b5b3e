using System.Windows.Threading;

namespace Utilities.DotNet.WPF.MVVM;

/// <summary>
/// What a view model may use of its dialog.
/// </summary>
public interface IMvvmDialog
{
    Dispatcher Dispatcher { get; }

    /// <summary>
    /// Ends the modal dialog with the given result.
    /// </summary>
    void Close(bool? dialogResult);
}
