/*
 * Settings of a fill-in-the-blanks activity, bound to FillinBlanksUserControlViewModel. A number
 * of blanks the view model refused (the activity has run) is put back, and the view model takes
 * changes again.
 */
using CalvoDor2.Controls.ViewModel.Activities;
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls.Activities
{
    public partial class FillinBlanksUserControl : UserControl
    {
        public FillinBlanksUserControl()
        {
            this.InitializeComponent();
        }

        private void ChoiceBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is FillinBlanksUserControlViewModel viewModel && viewModel.CancelModification)
            {
                choiceBox.SelectedItem = viewModel.Choice;
                viewModel.CancelModification = false;
            }
        }
    }
}
