/*
 * Keeps a group of pen and highlighter toolbar items, spread between the segment's own Items and
 * the popup's items, and passes their selection, colour and thickness changes on to the host. When
 * the segment loads, and whenever an item is created, the item is wired to shared handlers and
 * gets the colour set, thickness limits and group name. Add and delete clicks go through AddItem
 * and RemoveItem. Both finish by recomputing every item's add and delete flags against the
 * per-kind maximum. SetPenItems and SetHighlighterItems replace all items of one kind from
 * attribute lists, and the Get…ItemAttributes methods read them back in the same order.
 */
using CalvoDor2.Controls.Model;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CalvoDor2.Controls.CustomControls
{
    /// <summary>
    /// PensToolbarSegment contains NewPenToolbarItem and NewHighlighterToolbarItem items. 
    /// All items are grouped together and have the same group name.
    /// 
    /// Each item has one color and one thickness value. 
    /// Adding an item creates a new item with the next color of the color set.
    /// </summary>
    public class PensToolbarSegment : ToolbarSegment
    {
        /// <summary>
        /// Add as many colors as you want your pen item to switch between.
        /// </summary>
        public IEnumerable<Color> PenColors
        {
            get { return (IEnumerable<Color>)GetValue(ColorsProperty); }
            set { SetValue(ColorsProperty, value); }
        }
        /// <summary>
        /// Registered under the name PenColors, so XAML and bindings use PenColors even though the
        /// field is ColorsProperty. It has no default value, so it reads null until set.
        /// </summary>
        public static readonly DependencyProperty ColorsProperty =
            DependencyProperty.Register("PenColors", typeof(IEnumerable<Color>), typeof(PensToolbarSegment));


        /// <summary>
        /// This Event will be raised when the PenAttributes of this PensToolbarSegment change.
        /// </summary>
        public event EventHandler<PenAttributesEventArgs> PenAttributesChanged;

        /// <summary>
        /// This Command will be executed when the PenAttributes of this PensToolbarSegment change.
        /// </summary>
        public ICommand PenAttributesChangedCommand
        {
            get { return (ICommand)GetValue(PenAttributesChangedCommandProperty); }
            set { SetValue(PenAttributesChangedCommandProperty, value); }
        }
        public static readonly DependencyProperty PenAttributesChangedCommandProperty =
            DependencyProperty.Register("PenAttributesChangedCommand", typeof(ICommand), typeof(PensToolbarSegment));

        /// <summary>
        /// Sets the maximum amount of pen tool items in this PensToolbarSegment.
        /// <para>Defaults to 5.</para>
        /// </summary>
        public int MaximumPenItems
        {
            get { return (int)GetValue(MaximumPenItemsProperty); }
            set { SetValue(MaximumPenItemsProperty, value); }
        }
        /// <summary>
        /// The limit is compared against the combined count of pen items in Items and in the popup,
        /// not the count in each container.
        /// </summary>
        public static readonly DependencyProperty MaximumPenItemsProperty =
            DependencyProperty.Register("MaximumPenItems", typeof(int), typeof(PensToolbarSegment), new PropertyMetadata(5));

        /// <summary>
        /// Sets the minimum thickness value that any pen item of this PensToolbarSegment may have.
        /// </summary>
        public double MinimumPenThickness
        {
            get { return (double)GetValue(MinimumPenThicknessProperty); }
            set { SetValue(MinimumPenThicknessProperty, value); }
        }
        /// <summary>
        /// No default is registered, so it reads 0.0 until set. The value is copied onto a pen item
        /// only in BindPenCommands, so a later change reaches existing items only when they are
        /// bound again.
        /// </summary>
        public static readonly DependencyProperty MinimumPenThicknessProperty =
            DependencyProperty.Register("MinimumPenThickness", typeof(double), typeof(PensToolbarSegment));


        /// <summary>
        /// Sets the maximum thickness value that any pen item of this PensToolbarSegment may have.
        /// </summary>
        public double MaximumPenThickness
        {
            get { return (double)GetValue(MaximumPenThicknessProperty); }
            set { SetValue(MaximumPenThicknessProperty, value); }
        }
        public static readonly DependencyProperty MaximumPenThicknessProperty =
            DependencyProperty.Register("MaximumPenThickness", typeof(double), typeof(PensToolbarSegment));


        /// <summary>
        /// All items inside a PensToolbarSegment belong to the same group.
        /// </summary>
        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }
        /// <summary>
        /// The name is copied onto items in two places: BindPenCommands and BindHighlighterCommands
        /// set each item's GroupName, and the Loaded handler sets it on every RadioButton item.
        /// Radio buttons that share a group name uncheck each other.
        /// </summary>
        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register("GroupName", typeof(string), typeof(PensToolbarSegment));



        /// <summary>
        /// Add as many colors as you want your highlighter item to switch between.
        /// </summary>
        public IEnumerable<Color> HighlighterColors 
        {
            get { return (IEnumerable<Color>)GetValue(HighlighterColorsProperty); }
            set { SetValue(HighlighterColorsProperty, value); }
        }
        public static readonly DependencyProperty HighlighterColorsProperty =
            DependencyProperty.Register("HighlighterColors", typeof(IEnumerable<Color>), typeof(PensToolbarSegment));

        /// <summary>
        /// This Command will be executed when the HighlighterAttributes of this PensToolbarSegment change.
        /// </summary>
        public ICommand HighlighterAttributesChangedCommand
        {
            get { return (ICommand)GetValue(HighlighterAttributesChangedCommandProperty); }
            set { SetValue(HighlighterAttributesChangedCommandProperty, value); }
        }
        public static readonly DependencyProperty HighlighterAttributesChangedCommandProperty =
            DependencyProperty.Register("HighlighterAttributesChangedCommand", typeof(ICommand), typeof(PensToolbarSegment));

        /// <summary>
        /// This Event will be raised when the HighlighterAttributes of this PensToolbarSegment change.
        /// </summary>
        public event EventHandler<PenAttributesEventArgs> HighlighterAttributesChanged;

        /// <summary>
        /// Sets the maximum amount of highlighter tool items in this PensToolbarSegment.
        /// <para>Defaults to 5.</para>
        /// </summary>
        public int MaximumHighlighterItems
        {
            get { return (int)GetValue(MaximumHighlighterItemsProperty); }
            set { SetValue(MaximumHighlighterItemsProperty, value); }
        }
        public static readonly DependencyProperty MaximumHighlighterItemsProperty =
            DependencyProperty.Register("MaximumHighlighterItems", typeof(int), typeof(PensToolbarSegment), new PropertyMetadata(5));

        /// <summary>
        /// Sets the minimum thickness value that any highlighter item of this PensToolbarSegment may have.
        /// </summary>
        public double MinimumHighlighterThickness
        {
            get { return (double)GetValue(MinimumHighlighterThicknessProperty); }
            set { SetValue(MinimumHighlighterThicknessProperty, value); }
        }
        public static readonly DependencyProperty MinimumHighlighterThicknessProperty =
            DependencyProperty.Register("MinimumHighlighterThickness", typeof(double), typeof(PensToolbarSegment));


        /// <summary>
        /// Sets the maximum thickness value that any highlighter item of this PensToolbarSegment may have.
        /// </summary>
        public double MaximumHighlighterThickness
        {
            get { return (double)GetValue(MaximumHighlighterThicknessProperty); }
            set { SetValue(MaximumHighlighterThicknessProperty, value); }
        }
        public static readonly DependencyProperty MaximumHighlighterThicknessProperty =
            DependencyProperty.Register("MaximumHighlighterThickness", typeof(double), typeof(PensToolbarSegment));


        static PensToolbarSegment()
        {
            // Points the default style key at this type so the theme style for PensToolbarSegment
            // is used instead of the base segment's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PensToolbarSegment), new FrameworkPropertyMetadata(typeof(PensToolbarSegment)));
        }

        public PensToolbarSegment() : base ()
        {
            // Loaded can fire more than once in WPF. The bind methods unsubscribe before
            // subscribing, so repeated loads do not stack handlers.
            this.Loaded += ToolbarSegment_Loaded;
        }

        /// <summary>
        /// OnLoad of the segment.
        /// 
        /// Applies GroupName and bindings to all items of this segment.
        /// Updates the add/delete buttons of ToolbarItems.
        /// </summary>
        private void ToolbarSegment_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the segment's own Items are walked here. Popup items are bound when the add
            // handlers or the Set… methods create them.
            foreach (var item in Items)
            {
                // Uses an exact type match, so a subclass of NewPenToolbarItem or
                // NewHighlighterToolbarItem would not be bound.
                if (item.GetType() == typeof(NewPenToolbarItem))
                {
                    var toolbarItem = item as NewPenToolbarItem;
                    BindPenCommands(toolbarItem);
                }
                else if (item.GetType() == typeof(NewHighlighterToolbarItem))
                {
                    var toolbarItem = item as NewHighlighterToolbarItem;
                    BindHighlighterCommands(toolbarItem);
                }
                // A separate check, so any RadioButton item joins the group, including items that
                // are neither pens nor highlighters.
                if (item is RadioButton radioButton)
                {
                    radioButton.GroupName = GroupName;
                }
            }

            // Must run after binding, because the bind methods force IsAddEnabled and
            // IsDeleteEnabled to true. Without this call, those flags would stay true even at the
            // maximum or with a single item.
            UpdateAddAndDeleteButtonStatus();
        }

        /// <summary>
        /// Adds an item after source, or at the alternative index if source is not found.
        /// </summary>
        /// <param name="source">Item where new item is added to next</param>
        /// <param name="newItem">New Item</param>
        /// <param name="alternativeIndex"></param>
        private void AddItem(object source, object newItem, int alternativeIndex = -1)
        {
            // The segment's Items are searched first, then the popup's items. The new item goes
            // directly after source in whichever container holds it.
            int i = Items.IndexOf(source);
            if (i > -1)
            {
                Items.Insert(i + 1, newItem);
            }
            else
            {
                i = _popupItemsControl.Items.IndexOf(source);

                if (i > -1)
                {
                    _popupItemsControl.Items.Insert(i + 1, newItem);
                }
                else if (_popupItemsControl.Items.Count > 0)
                {
                    if (alternativeIndex >= 0)
                    {
                        _popupItemsControl.Items.Insert(alternativeIndex, newItem);
                    }
                    else
                    {
                        _popupItemsControl.Items.Add(newItem);
                    }
                }
                else if (alternativeIndex >= 0)
                {
                    Items.Insert(alternativeIndex, newItem);
                }
                else
                {
                    Items.Add(newItem);
                }
            }
            // Runs after every insert, so the add flags of all items of that kind reflect the new
            // total at once.
            UpdateAddAndDeleteButtonStatus();
        }

        private void AddItem(int index, object newItem)
        {
        }

        /// <summary>
        /// Remove the given item.
        /// </summary>
        /// <param name="item"></param>
        private void RemoveItem(object item)
        {
            // Items is checked before the popup. An item found in neither is ignored, but the
            // flags are still recomputed.
            if (Items.Contains(item))
            {
                Items.Remove(item);
            }
            else if (_popupItemsControl.Items.Contains(item))
            {
                _popupItemsControl.Items.Remove(item);
            }

            UpdateAddAndDeleteButtonStatus();
        }

        /// <summary>
        /// Update the delete buttons based on the amount of items.
        /// Update the add buttons based on the maximum amount of items.
        /// </summary>
        private void UpdateAddAndDeleteButtonStatus()
        {
            // Counts cover both containers together. For example, MaximumPenItems 5 with 3 pens in
            // Items and 2 in the popup gives 5 < 5, which is false, so Add is off on all five. A
            // lone highlighter has Count 1, so its Delete is off, which keeps at least one item of
            // each kind that has any.
            var penToolbarItems = GetPenToolbarItems();
            var highlighterToolbarItems = GetHighlighterToolbarItems();

            foreach (var penItem in penToolbarItems)
            {
                penItem.IsAddEnabled = penToolbarItems.Count < MaximumPenItems;
                penItem.IsDeleteEnabled = penToolbarItems.Count > 1;
            }

            foreach (var highlighterItem in highlighterToolbarItems)
            {
                highlighterItem.IsAddEnabled = highlighterToolbarItems.Count < MaximumHighlighterItems;
                highlighterItem.IsDeleteEnabled = highlighterToolbarItems.Count > 1;
            }
        }

        /// <summary>
        /// Returns all pen toolbar items of the segment and its popup.
        /// </summary>
        private List<NewPenToolbarItem> GetPenToolbarItems()
        {
            // Items are listed first, then popup items, each in container order. This order is the
            // order in which GetPenItemAttributes reports pens.
            var penItems = new List<NewPenToolbarItem>();
            foreach (var item in Items)
            {
                if (item.GetType() == typeof(NewPenToolbarItem))
                {
                    penItems.Add(item as NewPenToolbarItem);
                }
            }
            foreach (var item in _popupItemsControl.Items)
            {
                if (item.GetType() == typeof(NewPenToolbarItem))
                {
                    penItems.Add(item as NewPenToolbarItem);
                }
            }
            return penItems;
        }

        /// <summary>
        /// Returns all highlighter toolbar items of the segment and its popup.
        /// </summary>
        private List<NewHighlighterToolbarItem> GetHighlighterToolbarItems()
        {
            var highlighterItems = new List<NewHighlighterToolbarItem>();
            foreach (var item in Items)
            {
                if (item.GetType() == typeof(NewHighlighterToolbarItem))
                {
                    highlighterItems.Add(item as NewHighlighterToolbarItem);
                }
            }
            foreach (var item in _popupItemsControl.Items)
            {
                if (item.GetType() == typeof(NewHighlighterToolbarItem))
                {
                    highlighterItems.Add(item as NewHighlighterToolbarItem);
                }
            }
            return highlighterItems;
        }


        /* PEN */

        /// <summary>
        /// Sets pen toolbar items based on InkItemAttributes
        /// </summary>
        /// <param name="inkAttributes"></param>
        public void SetPenItems(List<InkItemAttributes> inkAttributes)
        {
            // Each existing pen item is removed from both containers, because it sits in only one
            // of them.
            var items = GetPenToolbarItems();
            foreach (var item in items)
            {
                Items.Remove(item);
                _popupItemsControl.Items.Remove(item);
            }

            object lastItem = null;

            foreach (var item in inkAttributes)
            {
                var newItem = new NewPenToolbarItem() { SelectedColor = item.Color, Thickness = item.Thickness };
                BindPenCommands(newItem);

                // The first new item has a null lastItem and alternativeIndex 0, so it goes to
                // index 0 of the popup if the popup holds items, otherwise index 0 of Items. Each
                // later item goes right after the previous one. For example, attributes A, B, C
                // end up as A, B, C at the front.
                AddItem(lastItem, newItem, lastItem == null ? 0 : -1);

                lastItem = newItem;
            }
        }

        /// <summary>
        /// Returns pen toolbar items as InkItemAttributes
        /// </summary>
        /// <returns></returns>
        public List<InkItemAttributes> GetPenItemAttributes()
        {
            // The list follows GetPenToolbarItems order, Items first and then the popup, so it
            // matches the list that SetPenItems was given only if the items stayed in the same
            // containers.
            var pens = new List<InkItemAttributes>();
            var items = GetPenToolbarItems();

            foreach (var item in items)
            {
                pens.Add(new InkItemAttributes() { Color = item.SelectedColor, Thickness = item.Thickness });
            }
            return pens;
        }

        /// <summary>
        /// Bind Commands to Pen ToolbarItem Add, Delete, OnChange
        /// </summary>
        /// <param name="penToolbarItem"></param>
        private void BindPenCommands(NewPenToolbarItem penToolbarItem)
        {
            // Each read of PenAttributesCommand builds a new RelayCommand, so the colour and
            // thickness properties get separate but equivalent commands. The item passes itself as
            // the parameter so the command knows which item changed.
            penToolbarItem.ColorChangedCommand = PenAttributesCommand;
            penToolbarItem.ColorChangedCommandParameter = penToolbarItem;

            penToolbarItem.ThicknessChangedCommand = PenAttributesCommand;
            penToolbarItem.ThicknessChangedCommandParameter = penToolbarItem;

            // Both flags start true here. UpdateAddAndDeleteButtonStatus corrects them after the
            // item is added, or after Loaded.
            penToolbarItem.IsAddEnabled = true;
            penToolbarItem.IsDeleteEnabled = true;

            // The values are copied at bind time rather than bound, so later changes to the
            // segment's colours or thickness limits reach an item only when it is bound again.
            penToolbarItem.Colors = PenColors;
            penToolbarItem.MinimumThickness = MinimumPenThickness;
            penToolbarItem.MaximumThickness = MaximumPenThickness;
            penToolbarItem.GroupName = GroupName;

            // Removing the handler first makes repeated binding of the same item leave exactly one
            // subscription. Removing a handler that was never added does nothing.
            penToolbarItem.Checked -= PenToolbar_Checked;
            penToolbarItem.Checked += PenToolbar_Checked;

            penToolbarItem.AddClicked -= PenToolbar_AddClicked;
            penToolbarItem.AddClicked += PenToolbar_AddClicked;


            penToolbarItem.DeleteClicked -= PenToolbar_DeleteClicked;
            penToolbarItem.DeleteClicked += PenToolbar_DeleteClicked;
        }

        /// <summary>
        /// Pen Checked Event
        /// </summary> 
        private void PenToolbar_Checked(object sender, RoutedEventArgs e)
        {
            // Checking an item runs the same command as a colour or thickness change, so selecting
            // a pen reports its current attributes to the host.
            PenAttributesCommand.Execute(sender);
        }

        /// <summary>
        /// Change Pen Color to next available color, add new Item into that color.. 
        /// </summary> 
        private void PenToolbar_AddClicked(object sender, EventArgs e)
        {
            var item = sender as NewPenToolbarItem;
            var color = item.SelectedColor;

            // The new colour is the one after the clicked item's colour in PenColors, wrapping at
            // the end. For example, with colours [A, B, C] and item colour C, the index is 2 and
            // (2 + 1) % 3 = 0, which gives A. A colour not in the list also gives A.
            int i = PenColors.ToList().IndexOf(color);

            if (i == -1)
            {
                color = PenColors.ElementAt(0);
            }
            else
            {
                color = PenColors.ElementAt((i + 1) % PenColors.Count());
            }

            // The new item keeps the clicked item's thickness. Only the colour moves on.
            var newItem = new NewPenToolbarItem() { SelectedColor = color, Thickness = item.Thickness };
            BindPenCommands(newItem);

            // The new item goes right after the clicked item in whichever container holds it. The
            // -1 fallback appends it if the clicked item is no longer in either container.
            AddItem(sender, newItem, -1);
        }

        /// <summary>
        /// Pen Delete Event
        /// </summary>
        private void PenToolbar_DeleteClicked(object sender, EventArgs e)
        {
            // RemoveItem does not count items itself. Keeping one pen relies on
            // UpdateAddAndDeleteButtonStatus turning Delete off when only one remains.
            RemoveItem(sender);
        }

        /// <summary>
        /// Changed on Click, Color Change or Thickness Change
        /// </summary>
        private ICommand PenAttributesCommand
        {
            get
            {
                return new RelayCommand<NewPenToolbarItem>(
                    new Action<NewPenToolbarItem>((NewPenToolbarItem toolbarItem) =>
                    {
                        // Applying ! to a bool? gives a bool?, and ?? true turns null into true.
                        // So the command returns for false or null and goes on only when IsChecked
                        // is true. Edits on an unchecked item report nothing.
                        if (!toolbarItem.IsChecked ?? true)
                        {
                            return;
                        }

                        var args = new PenAttributesEventArgs()
                        {
                            Color = toolbarItem.SelectedColor,
                            Thickness = toolbarItem.Thickness
                        };
                        // The host command runs only when CanExecute accepts the args. The event
                        // is raised afterwards either way, with the same args instance.
                        if ((PenAttributesChangedCommand != null) && PenAttributesChangedCommand.CanExecute(args))
                        {
                            PenAttributesChangedCommand?.Execute(args);
                        }
                        PenAttributesChanged?.Invoke(this, args);
                    }), false);
            }
        }

        /* HIGHLIGHTER */

        public void SetHighlighterItems(List<InkItemAttributes> inkAttributes)
        {
            // Mirrors SetPenItems. Old highlighters are removed from both containers before the
            // new ones are built.
            var items = GetHighlighterToolbarItems();
            foreach (var item in items)
            {
                Items.Remove(item);
                _popupItemsControl.Items.Remove(item);
            }

            object lastItem = null;
            var penItems = GetPenToolbarItems();
            // Highlighters are chained after the last pen in GetPenToolbarItems order, so they
            // follow the pens. With no pens, lastItem is null and alternativeIndex is -1, so they
            // go to the end of a non-empty popup, or else to the end of Items.
            if (penItems.Count > 0)
            {
                lastItem = penItems[penItems.Count - 1];
            }
            foreach (var item in inkAttributes)
            {
                var newItem = new NewHighlighterToolbarItem() { SelectedColor = item.Color, Thickness = item.Thickness };
                BindHighlighterCommands(newItem);

                AddItem(lastItem, newItem, -1);

                lastItem = newItem;
            }

        }

        public List<InkItemAttributes> GetHighlighterItemAttributes()
        {
            var highlighters = new List<InkItemAttributes>();
            // The order matches GetHighlighterToolbarItems: Items first, then the popup.
            var items = GetHighlighterToolbarItems();

            foreach (var item in items)
            {
                highlighters.Add(new InkItemAttributes() { Color = item.SelectedColor, Thickness = item.Thickness });
            }
            return highlighters;
        }

        private void BindHighlighterCommands(NewHighlighterToolbarItem highlighterItem)
        {
            // Same wiring as BindPenCommands but with the highlighter command, colours and
            // thickness limits. Changes to one method usually need matching changes in the other.
            highlighterItem.ColorChangedCommand = HighlighterAttributesCommand;
            highlighterItem.ColorChangedCommandParameter = highlighterItem;

            highlighterItem.ThicknessChangedCommand = HighlighterAttributesCommand;
            highlighterItem.ThicknessChangedCommandParameter = highlighterItem;

            highlighterItem.IsAddEnabled = true;
            highlighterItem.IsDeleteEnabled = true;

            highlighterItem.Colors = HighlighterColors;

            highlighterItem.MinimumThickness = MinimumHighlighterThickness;
            highlighterItem.MaximumThickness = MaximumHighlighterThickness;
            highlighterItem.GroupName = GroupName;

            // Unsubscribe before subscribing so that rebinding on a repeated Loaded leaves one
            // handler per event.
            highlighterItem.Checked -= HighlighterToolbar_Checked;
            highlighterItem.Checked += HighlighterToolbar_Checked;

            highlighterItem.AddClicked -= HighlighterToolbar_AddClicked;
            highlighterItem.AddClicked += HighlighterToolbar_AddClicked;

            highlighterItem.DeleteClicked -= HighlighterToolbar_DeleteClicked;
            highlighterItem.DeleteClicked += HighlighterToolbar_DeleteClicked;
        }

        private void HighlighterToolbar_Checked(object sender, RoutedEventArgs e)
        {
            // Selecting a highlighter reports its attributes through the same command as colour
            // and thickness edits.
            HighlighterAttributesCommand.Execute(sender);
        }

        /// <summary>
        /// Event for Highlighter Add
        /// </summary>
        /// <param>Automatically change color to the next available color and add that new color.</param>
        private void HighlighterToolbar_AddClicked(object sender, EventArgs e)
        {
            var item = sender as NewHighlighterToolbarItem;
            var color = item.SelectedColor;

            // Same cycling as for pens, over HighlighterColors: the next colour after the item's
            // colour, wrapping around, or the first colour when the item's colour is not in the
            // set.
            int i = HighlighterColors.ToList().IndexOf(color);

            if (i == -1)
            {
                color = HighlighterColors.ElementAt(0);
            }
            else
            {
                color = HighlighterColors.ElementAt((i + 1) % HighlighterColors.Count());
            }

            var newItem = new NewHighlighterToolbarItem() { SelectedColor = color, Thickness = item.Thickness };
            BindHighlighterCommands(newItem);

            // Inserted right after the clicked highlighter, then all add and delete flags are
            // recomputed.
            AddItem(sender, newItem, -1);
        }

        private void HighlighterToolbar_DeleteClicked(object sender, EventArgs e)
        {
            // As with pens, the last highlighter stays only because its Delete flag is turned off
            // when the count is 1.
            RemoveItem(sender);
        }

        /// <summary>
        /// Changed on Click, Color Change or Thickness Change
        /// </summary>
        private ICommand HighlighterAttributesCommand
        {
            get
            {
                return new RelayCommand<NewHighlighterToolbarItem>(
                    new Action<NewHighlighterToolbarItem>((NewHighlighterToolbarItem toolbarItem) =>
                    {
                        // Only a highlighter whose IsChecked is true reports. A false or null
                        // value returns early.
                        if (!toolbarItem.IsChecked ?? true)
                        {
                            return;
                        }
                        var args = new PenAttributesEventArgs()
                        {
                            Color = toolbarItem.SelectedColor,
                            Thickness = toolbarItem.Thickness
                        };
                        // The host command runs only when CanExecute accepts the args, and
                        // HighlighterAttributesChanged is raised afterwards in every case.
                        if ((HighlighterAttributesChangedCommand != null) && HighlighterAttributesChangedCommand.CanExecute(args))
                        {
                            HighlighterAttributesChangedCommand?.Execute(args);
                        }
                        HighlighterAttributesChanged?.Invoke(this, args);
                    }), false);
            }
        }
    }
}
