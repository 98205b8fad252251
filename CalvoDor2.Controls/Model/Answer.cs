/*
 * Holds one answer's text plus a bindable list of answer strings for the view.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;

namespace CalvoDor2.Controls.Model
{
    public class Answer : ViewModelBase
    {
        #region Private

        private string _text;

        #endregion Private

        #region Constructor

        public Answer()
        {
            // Answers starts as an empty collection so bindings never see null, unless a caller
            // replaces it.
            Answers = new ObservableCollection<string>();
        }

        #endregion Constructor

        #region Properties

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Every assignment, even of an unchanged value, raises AnswerUpdated before
                // PropertyChanged, so event subscribers run before bindings refresh.
                _text = value;

                AnswerUpdated?.Invoke(this, new EventArgs());

                RaisePropertyChanged(() => Text);
            }
        }

        #endregion Properties

        #region Events

        public event EventHandler AnswerUpdated;

        #endregion Events

        public ObservableCollection<string> Answers { get; set; }
    }
}
