/*
 * Bindable settings for one ink item: its color, thickness, the commands its view invokes, and its
 * add, delete and selected flags. Copy makes a separate item that shares the same command
 * instances.
 */
using GalaSoft.MvvmLight;
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace CalvoDor2.Controls.Model
{
    [Serializable]
    public class InkItemAttributes : ObservableObject
    {
        #region Private

        private bool _isAddEnabled;
        private bool _isDeleteEnabled;
        private bool _isSelected;

        #endregion Private

        /// <summary>
        /// Shared type tags for marker and highlighter; these are static fields, not constants, so
        /// any code can reassign them.
        /// </summary>
        public static string TYPE_MARKER = "marker";
        public static string TYPE_HIGHLIGHTER = "highlighter";

        /// <summary>
        /// Color, Thickness and the commands raise no change notification; only the three flags
        /// below do.
        /// </summary>
        public Color Color { get; set; }

        public double Thickness { get; set; }

        public ICommand ColorChangedCommand { get; set; }

        public ICommand ThicknessChangedCommand { get; set; }

        public ICommand AddCommand { get; set; }

        public ICommand DeleteCommand { get; set; }

        public ICommand SelectedCommand { get; set; }

        public bool IsAddEnabled
        {
            get
            {
                return _isAddEnabled;
            }
            set
            {
                _isAddEnabled = value;
                RaisePropertyChanged(() => IsAddEnabled);
            }
        }

        public bool IsDeleteEnabled
        {
            get
            {
                return _isDeleteEnabled;
            }
            set
            {
                _isDeleteEnabled = value;
                RaisePropertyChanged(() => IsDeleteEnabled);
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

        /// <summary>
        /// Builds a new item with the same color, thickness, command instances and enable flags.
        /// IsSelected is not copied, so the copy always starts unselected, and setting Color or
        /// Thickness on one item later leaves the other unchanged.
        /// </summary>
        public InkItemAttributes Copy()
        {
            return new InkItemAttributes()
            {
                Color = Color,
                Thickness = Thickness,
                ColorChangedCommand = ColorChangedCommand,
                ThicknessChangedCommand = ThicknessChangedCommand,
                AddCommand = AddCommand,
                DeleteCommand = DeleteCommand,
                SelectedCommand = SelectedCommand,
                IsAddEnabled = IsAddEnabled,
                IsDeleteEnabled = IsDeleteEnabled
            };
        }
    }
}
