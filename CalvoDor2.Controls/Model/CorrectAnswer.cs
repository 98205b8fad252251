/*
 * Bindable pair of one answer choice character and whether it is selected; both setters raise a
 * change notification on every assignment, equal values included, so views can toggle selection
 * through a binding on IsSelected.
 */
using GalaSoft.MvvmLight;

namespace CalvoDor2.Controls.Model
{
    public class CorrectAnswer : ViewModelBase
    {
        #region Private

        private char _choice;
        private bool _isSelected;

        #endregion Private

        #region Properties

        public char Choice
        {
            get
            {
                return _choice;
            }
            set
            {
                _choice = value;
                RaisePropertyChanged(() => Choice);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        #endregion Properties
    }
}
