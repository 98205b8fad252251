/*
 * The task pane's footer: a hint about activity buttons or about draggable objects, whichever the
 * panel shows.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls
{
    public partial class TaskPaneFooterControl : UserControl
    {
        /// <summary>
        /// Holds two flags as dependency properties so the pane's XAML can bind them; the CLR
        /// properties below only wrap GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty IsShowActivityFooterProperty =
            DependencyProperty.Register("IsShowActivityFooter", typeof(bool), typeof(TaskPaneFooterControl));

        /// <summary>
        /// Registered without metadata, so like the flag above it defaults to false, and nothing
        /// stops both being true at once.
        /// </summary>
        public static readonly DependencyProperty IsShowDraggableFooterProperty =
            DependencyProperty.Register("IsShowDraggableFooter", typeof(bool), typeof(TaskPaneFooterControl));

        public TaskPaneFooterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings set the dependency property directly, so code added to these accessors would
        /// not run for them.
        /// </summary>
        public bool IsShowActivityFooter
        {
            get { return (bool)GetValue(IsShowActivityFooterProperty); }
            set { SetValue(IsShowActivityFooterProperty, value); }
        }

        public bool IsShowDraggableFooter
        {
            get { return (bool)GetValue(IsShowDraggableFooterProperty); }
            set { SetValue(IsShowDraggableFooterProperty, value); }
        }
    }
}
