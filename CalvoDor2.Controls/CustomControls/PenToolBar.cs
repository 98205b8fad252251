/*
 * Shows a bound ObservableCollection of InkItemAttributes models and puts this toolbar's commands
 * onto each model, so the item template can call add, delete, select, colour and thickness
 * commands on the model itself. Setting InkItems binds every existing model and subscribes to the
 * collection. Later additions are bound in InkItems_CollectionChanged, which also recomputes each
 * model's add and delete flags from the count. Add inserts a copy after the clicked model and
 * delete removes it, so both flow back through the same change handler. Selection and edits on a
 * selected model go to PenAttributesChangedCommand and raise PenAttributesChanged.
 */
using CalvoDor2.Controls.Model;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CalvoDor2.Controls.CustomControls
{
    /// <summary>
    /// Contains PenInk items. 
    /// Each item is an InkItemAttributes. 
    /// Each item has one color and one thickness.
    /// </summary>
    [TemplatePart(Name = "PART_ItemsControl", Type = typeof(ItemsControl))]
    public class PenToolBar : Control
    {
        /// <summary>
        /// Raised after PenAttributesChangedCommand, carrying only the model's colour and
        /// thickness.
        /// </summary>
        public event EventHandler<PenAttributesEventArgs> PenAttributesChanged;

        private ItemsControl _itemsControl;

        /// <summary>
        /// Contains the Ink-Items which are used in this Toolbar.
        /// </summary>
        public ObservableCollection<InkItemAttributes> InkItems
        {
            get { return (ObservableCollection<InkItemAttributes>)GetValue(InkItemsProperty); }
            set { SetValue(InkItemsProperty, value); }
        }
        /// <summary>
        /// The callback binds commands on the models and hooks the collection, so a collection set
        /// here is the one whose changes are tracked.
        /// </summary>
        public static readonly DependencyProperty InkItemsProperty =
            DependencyProperty.Register("InkItems", typeof(ObservableCollection<InkItemAttributes>), typeof(PenToolBar),
                new PropertyMetadata(new PropertyChangedCallback(InkItemsChangedCallback)));


        /// <summary>
        /// The colors available to the items of this toolbar.
        /// </summary>
        public IEnumerable<Color> Colors
        {
            get { return (IEnumerable<Color>)GetValue(ColorsProperty); }
            set { SetValue(ColorsProperty, value); }
        }
        public static readonly DependencyProperty ColorsProperty =
            DependencyProperty.Register("Colors", typeof(IEnumerable<Color>), typeof(PenToolBar));


        /// <summary>
        /// Triggers, when a Selected item changes its values.
        /// Pass the InkItem as Parameter!!!
        /// </summary>
        public ICommand PenAttributesChangedCommand
        {
            get { return (ICommand)GetValue(PenAttributesChangedCommandProperty); }
            set { SetValue(PenAttributesChangedCommandProperty, value); }
        }
        /// <summary>
        /// This command receives the InkItemAttributes model itself as its parameter, while the
        /// event gets a PenAttributesEventArgs built from it.
        /// </summary>
        public static readonly DependencyProperty PenAttributesChangedCommandProperty =
            DependencyProperty.Register("PenAttributesChangedCommand", typeof(ICommand), typeof(PenToolBar));

        private ICommand SelectedCommand
        {
            get
            {
                // Each read builds a new RelayCommand. Unlike the colour and thickness commands,
                // this one reports without checking IsSelected.
                return new GalaSoft.MvvmLight.Command.RelayCommand<InkItemAttributes>(
                    new Action<InkItemAttributes>((InkItemAttributes model) =>
                    {
                        if ((PenAttributesChangedCommand != null) && PenAttributesChangedCommand.CanExecute(model))
                        {
                            PenAttributesChangedCommand?.Execute(model);
                        }
                        PenAttributesChanged?.Invoke(this, new PenAttributesEventArgs()
                        {
                            Color = model.Color,
                            Thickness = model.Thickness
                        });
                    }), false);
            }
        }

        private ICommand ColorChangedCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand<InkItemAttributes>(
                    new Action<InkItemAttributes>((InkItemAttributes model) =>
                    {
                        // Only the selected model reports. Colour edits on other models change the
                        // model but notify nobody.
                        if (model.IsSelected)
                        {
                            if ((PenAttributesChangedCommand != null) && PenAttributesChangedCommand.CanExecute(model))
                            {
                                PenAttributesChangedCommand?.Execute(model);
                            }
                            PenAttributesChanged?.Invoke(this, new PenAttributesEventArgs()
                            {
                                Color = model.Color,
                                Thickness = model.Thickness
                            });
                        }
                    }), false);
            }
        }

        private ICommand ThicknessChangedCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand<InkItemAttributes>(
                    new Action<InkItemAttributes>((InkItemAttributes model) =>
                    {
                        // Same rule as colour changes: thickness edits are reported only for the
                        // selected model.
                        if (model.IsSelected)
                        {
                            if ((PenAttributesChangedCommand != null) && PenAttributesChangedCommand.CanExecute(model))
                            {
                                PenAttributesChangedCommand?.Execute(model);
                            }
                            PenAttributesChanged?.Invoke(this, new PenAttributesEventArgs()
                            {
                                Color = model.Color,
                                Thickness = model.Thickness
                            });
                        }
                    }), false);
            }
        }

        /// <summary>
        /// Commands to add and delete new inkItems
        /// </summary>
        private ICommand AddCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand<InkItemAttributes>(
                    new Action<InkItemAttributes>((InkItemAttributes model) =>
                    {
                        // The insert goes through InkItems, so the collection-changed handler
                        // binds the copy and updates the flags.
                        InsertInkToolAfter(model);
                    }), false);
            }
        }

        private ICommand DeleteCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand<InkItemAttributes>(
                    new Action<InkItemAttributes>((InkItemAttributes model) =>
                    {
                        // Removal goes through InkItems. The collection-changed handler then turns
                        // Delete off on the last remaining model.
                        DeleteInkTool(model);
                    }), false);
            }
        }

        /// <summary>
        /// Sets the maximum amount of inkItems.
        /// Default = 5.
        /// </summary>
        public int MaximumItems
        {
            get { return (int)GetValue(MaximumItemsProperty); }
            set { SetValue(MaximumItemsProperty, value); }
        }
        /// <summary>
        /// The limit is compared with the item count by exact equality in
        /// InkItems_CollectionChanged.
        /// </summary>
        public static readonly DependencyProperty MaximumItemsProperty =
            DependencyProperty.Register("MaximumItems", typeof(int), typeof(PenToolBar), new PropertyMetadata(5));

        /// <summary>
        /// Sets the ContentTemplate of the items. 
        /// If you want to display special items inside the item content.
        /// </summary>
        public DataTemplate ItemContentTemplate
        {
            get { return (DataTemplate)GetValue(ItemContentTemplateProperty); }
            set { SetValue(ItemContentTemplateProperty, value); }
        }
        public static readonly DependencyProperty ItemContentTemplateProperty =
            DependencyProperty.Register("ItemContentTemplate", typeof(DataTemplate), typeof(PenToolBar));


        /// <summary>
        /// Sets the minimum thickness value that any item may have.
        /// </summary> 
        public double MinimumThickness
        {
            get { return (double)GetValue(MinimumThicknessProperty); }
            set { SetValue(MinimumThicknessProperty, value); }
        }
        public static readonly DependencyProperty MinimumThicknessProperty =
            DependencyProperty.Register("MinimumThickness", typeof(double), typeof(PenToolBar));


        /// <summary>
        /// Sets the maximum thickness value that any item may have.
        /// </summary>
        public double MaximumThickness
        {
            get { return (double)GetValue(MaximumThicknessProperty); }
            set { SetValue(MaximumThicknessProperty, value); }
        }
        public static readonly DependencyProperty MaximumThicknessProperty =
            DependencyProperty.Register("MaximumThickness", typeof(double), typeof(PenToolBar));


        static PenToolBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PenToolBar), new FrameworkPropertyMetadata(typeof(PenToolBar)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as cast leaves the field null when the template has no ItemsControl named
            // PART_ItemsControl.
            _itemsControl = GetTemplateChild("PART_ItemsControl") as ItemsControl;
        }

        private static void InkItemsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The collection replaced, or cleared with null, stops driving this toolbar's flags.
            if (e.NewValue != e.OldValue && e.OldValue is ObservableCollection<InkItemAttributes> oldItems)
            {
                oldItems.CollectionChanged -= ((PenToolBar)d).InkItems_CollectionChanged;
            }

            // Compares the old and new values by reference. A null new value skips binding, and so
            // does a value that is not an ObservableCollection of InkItemAttributes.
            if (e.NewValue != e.OldValue && e.NewValue != null)
            {
                var toolbar = d as PenToolBar;

                var inkItems = e.NewValue as ObservableCollection<InkItemAttributes>;
                if (inkItems != null)
                {
                    foreach (var inkItem in inkItems)
                    {
                        toolbar.BindCommands(inkItem);
                    }
                    // Removing before adding keeps one handler if the same collection is set
                    // again.
                    inkItems.CollectionChanged -= toolbar.InkItems_CollectionChanged;
                    inkItems.CollectionChanged += toolbar.InkItems_CollectionChanged;
                    // The add and delete flags that BindCommands turned on are worked out from the
                    // count, as after any change, so one model can't be deleted and a full set
                    // can't grow.
                    toolbar.InkItems_CollectionChanged(inkItems, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        /// <summary>
        /// OnChange of InkItems
        /// </summary>
        private void InkItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added models, and models put in place of others, are bound here. Models already
            // present were bound when InkItems was set.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (var item in e.NewItems)
                {
                    BindCommands(item as InkItemAttributes);
                }
            }

            // One model left means its Delete is off. For any other count every model gets Delete
            // back. With zero models, the else loop has nothing to visit.
            if (InkItems.Count == 1)
            {
                InkItems[0].IsDeleteEnabled = false;
            }
            else
            {
                foreach (var inkItem in InkItems)
                {
                    inkItem.IsDeleteEnabled = true;
                }
            }

            // For example, with MaximumItems 5 and five models, Add is off on all of them.
            // Removing one gives 4, and Add turns back on everywhere. This runs after
            // BindCommands, which would otherwise leave Add true.
            if (InkItems.Count == MaximumItems)
            {
                foreach (var inkItem in InkItems)
                {
                    inkItem.IsAddEnabled = false;
                }
            }
            else
            {
                foreach (var inkItem in InkItems)
                {
                    inkItem.IsAddEnabled = true;
                }
            }
        }

        /// <summary>
        /// Bind Commands 
        /// InkItem <--> this.COMMAND
        /// </summary>
        /// <param name="inkItem"></param>
        private void BindCommands(InkItemAttributes inkItem)
        {
            // Each right-hand side is a getter that builds a fresh RelayCommand, so every model
            // holds its own command objects tied to this toolbar.
            inkItem.ColorChangedCommand = ColorChangedCommand;
            inkItem.ThicknessChangedCommand = ThicknessChangedCommand;
            inkItem.AddCommand = AddCommand;
            inkItem.DeleteCommand = DeleteCommand;
            inkItem.SelectedCommand = SelectedCommand;
            // Both flags start true. The collection-changed handler recalculates them right after,
            // whether the bind comes from a change or from setting InkItems.
            inkItem.IsAddEnabled = true;
            inkItem.IsDeleteEnabled = true;
            inkItem.IsSelected = inkItem.IsSelected;
        }

        private void InsertInkToolAfter(InkItemAttributes model)
        {
            // IndexOf gives -1 for a model not in InkItems. Then -1 < Count - 1 puts the copy at
            // index 0 when the list is non-empty. A clicked last model has i == Count - 1 and
            // falls to Add.
            int i = InkItems.IndexOf(model);

            var item = model.Copy();

            if (i < InkItems.Count - 1)
            {
                InkItems.Insert(i + 1, item);
            }
            else
            {
                InkItems.Add(item);
            }
        }

        private void DeleteInkTool(InkItemAttributes model)
        {
            // The delete flag, not this method, keeps at least one model, since Remove accepts any
            // count.
            InkItems.Remove(model);
        }

    }
}
