/*
 * Hosts the effect group editor: it builds the view model over the given service, binds it as
 * DataContext, and turns button clicks into view-model calls. Group names are asked for through
 * InputDialog, and only a confirmed dialog reaches the view model. Saving writes every change
 * through SaveChanges before the window closes with a true DialogResult.
 */
using System.Windows;

namespace SlideImageShow.Views.Dialogs
{
    /// <summary>
    /// The code-behind for the Effect Group Manager window. It primarily handles
    /// dialog interactions and delegates logic to the ViewModel.
    /// </summary>
    public partial class EffectGroupManagerWindow : Window
    {
        private readonly EffectGroupManagerViewModel _viewModel;

        public EffectGroupManagerWindow(Services.EffectGroupService effectGroupService)
        {
            InitializeComponent();
            _viewModel = new EffectGroupManagerViewModel(effectGroupService);
            this.DataContext = _viewModel;
        }

        private void NewGroupButton_Click(object sender, RoutedEventArgs e)
        {
            var inputDialog = new InputDialog(SlideImageShow.Resources.Strings.Button_NewGroup, SlideImageShow.Resources.Strings.Message_EnterGroupName, "") { Owner = this };
            if (inputDialog.ShowDialog() == true)
            {
                _viewModel.AddNewGroup(inputDialog.InputText, this);
            }
        }

        private void RenameGroupButton_Click(object sender, RoutedEventArgs e)
        {
            // Rename prefills the dialog with the current name, so nothing opens without a
            // selection.
            if (_viewModel.SelectedGroup == null) return;

            var inputDialog = new InputDialog(SlideImageShow.Resources.Strings.Button_RenameGroup, SlideImageShow.Resources.Strings.Message_EnterGroupName, _viewModel.SelectedGroup.Name) { Owner = this };
            if (inputDialog.ShowDialog() == true)
            {
                _viewModel.RenameSelectedGroup(inputDialog.InputText, this);
            }
        }
        private void DeleteGroupButton_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation and the immediate storage delete both happen inside the view model.
            _viewModel.DeleteSelectedGroup(this);
        }

        private void SaveAndClose_Click(object sender, RoutedEventArgs e)
        {
            // Save runs first, so the caller sees a true DialogResult only after changes are
            // written.
            _viewModel.SaveChanges();
            this.DialogResult = true;
            this.Close();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes the list's live selection; the view model copies it before moving items.
            _viewModel.AddEffects(this.AvailableEffectsList.SelectedItems);
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.RemoveEffects(this.IncludedEffectsList.SelectedItems);
        }
    }
}
