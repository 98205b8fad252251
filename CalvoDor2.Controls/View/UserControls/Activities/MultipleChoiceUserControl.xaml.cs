/*
 * Settings of a multiple-choice activity, bound to MultipleChoiceUserControlViewModel. A single
 * correct answer is picked from a drop-down; with several allowed, each choice has a check box,
 * and a click makes that choice the view model's CorrectChoice, which rewrites the correct answers
 * from the checked boxes (or clears them when none is checked).
 */
using CalvoDor2.Controls.Model;
using CalvoDor2.Controls.ViewModel.Activities;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls.Activities
{
    public partial class MultipleChoiceUserControl : UserControl
    {
        public MultipleChoiceUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Lets the view model clear the difficulty level shown when quiz mode is turned off.
        /// </summary>
        public void RegisterEvent()
        {
            if (DataContext is MultipleChoiceUserControlViewModel viewModel)
            {
                viewModel.ResetRating = () => pointsBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// A number of choices the view model refused (the activity has run) is put back, and the
        /// view model takes changes again.
        /// </summary>
        private void ChoiceBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is MultipleChoiceUserControlViewModel viewModel && viewModel.CancelModification)
            {
                choiceBox.SelectedItem = viewModel.Choice;
                viewModel.CancelModification = false;
            }
        }

        private void CorrectChoice_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MultipleChoiceUserControlViewModel viewModel && (sender as CheckBox)?.DataContext is CorrectAnswer answer)
            {
                viewModel.CorrectChoice = viewModel.Choices.Any(c => c.IsSelected) ? answer : null;
            }
        }
    }
}
