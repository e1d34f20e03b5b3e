using System.Windows;

namespace Utilities.DotNet.WPF.MVVM;

/// <summary>
/// A dialog window whose data context is its view model.
/// </summary>
public class MvvmDialog<TViewModel> : Window, IMvvmDialog where TViewModel : MvvmDialogViewModel
{
    /// <summary>
    /// Gets the view model of the dialog
    /// </summary>
    public TViewModel ViewModel { get; }

    public MvvmDialog(TViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = viewModel;
        viewModel.MvvmDialog = this;
        Loaded += (_, _) => viewModel.OnLoaded();
    }

    /// <inheritdoc />
    public void Close(bool? dialogResult)
    {
        // Setting the result of a modal dialog closes it.
        DialogResult = dialogResult;
    }
}
