/*
 * Bindable description paired with a point value.
 */
using GalaSoft.MvvmLight;

namespace CalvoDor2.Controls.Model
{
    public class SpeedBonusPoint : ViewModelBase
    {
        #region Private

        private string _description;

        #endregion Private

        #region Properties
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// Point is an auto-property with no change notification, so views bound to it won't
        /// refresh when it changes after binding.
        /// </summary>
        public int Point { get; set; }

        #endregion Properties
    }
}
