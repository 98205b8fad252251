/*
 * Code-behind for the draggable objects editor that lets a click on a content container flip the
 * toggle button inside it.
 */
using CalvoDor2.Controls.Extensions;
using CalvoDor2.Controls.ViewModel;
using CalvoDor2.Core.Model;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CalvoDor2.Controls.View.UserControls
{
    /// <summary>
    /// Interaction logic for DraggableObjectsControl.xaml
    /// </summary>
    public partial class DraggableObjectsControl : UserControl
    {
        public DraggableObjectsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Toggles the first ToggleButton found inside the sender when the event's source is a
        /// ContentControl. An IsChecked of null stays null, since negating a null bool? gives null.
        /// </summary>
        private void ContentControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is ContentControl)
            {
                var toggleBtn = (sender as ContentControl).GetChildOfType<ToggleButton>();
                if (toggleBtn != null)
                    toggleBtn.IsChecked = !toggleBtn.IsChecked;
            }
        }
    }
}
