/*
 * A group of toolbar items shown side by side. Items that do not fit stay in the template's popup
 * list (PART_PopupItemsControl), which subclasses reach as _popupItemsControl; without a template
 * that list is an empty one of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalvoDor2.Controls.CustomControls
{
    [TemplatePart(Name = "PART_PopupItemsControl", Type = typeof(ItemsControl))]
    public class ToolbarSegment : ItemsControl
    {
        protected ItemsControl _popupItemsControl = new ItemsControl();

        static ToolbarSegment()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarSegment), new FrameworkPropertyMetadata(typeof(ToolbarSegment)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (GetTemplateChild("PART_PopupItemsControl") is ItemsControl popup && popup != _popupItemsControl)
            {
                // Items already moved to the popup move on to the template's list.
                foreach (var item in new System.Collections.ArrayList(_popupItemsControl.Items))
                {
                    _popupItemsControl.Items.Remove(item);
                    popup.Items.Add(item);
                }
                _popupItemsControl = popup;
            }
        }
    }
}
