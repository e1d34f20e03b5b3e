namespace Utilities.DotNet.WPF.MVVM;

/// <summary>
/// The base of a dialog's view model.
/// </summary>
public abstract class MvvmDialogViewModel
{
    /// <summary>
    /// Gets the dialog showing this view model
    /// </summary>
    public IMvvmDialog? MvvmDialog { get; internal set; }

    /// <summary>
    /// Called when the dialog has loaded.
    /// </summary>
    public virtual void OnLoaded()
    {
    }
}
