// Stands in for PowerPoint's Slides, Slide, SlideRange, the slide master with its custom layouts,
// the transition, the animation timeline and tags (Microsoft.Office.Interop.PowerPoint).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Slides : HostCollection<Slide>
    {
        private readonly Presentation _presentation;
        private int _nextSlideId = 256;

        internal Slides(Presentation presentation)
        {
            _presentation = presentation;
        }

        public Slide Add(int Index, PpSlideLayout Layout)
        {
            // The Layout argument is ignored here, so the new slide gets no layout and no
            // placeholders, while in PowerPoint it takes the placeholders of the given layout.
            return Insert(Index, _nextSlideId, null);
        }

        /// <summary>
        /// The new slide takes the layout's placeholders.
        /// </summary>
        public Slide AddSlide(int Index, CustomLayout pCustomLayout)
        {
            var slide = Insert(Index, _nextSlideId, pCustomLayout);
            foreach (var placeholder in pCustomLayout.Shapes.Where(s => s.Type == MsoShapeType.msoPlaceholder))
            {
                placeholder.CopyTo(slide.Shapes);
            }
            return slide;
        }

        /// <summary>
        /// With no index, every slide; else the slide or slides at the given index or indexes.
        /// </summary>
        public SlideRange Range(object Index = null)
        {
            if (Index == null)
            {
                return new SlideRange(Items);
            }
            var indexes = Index is int[] array ? array : Index is object[] objects ? objects.Select(Convert.ToInt32).ToArray() : new[] { Convert.ToInt32(Index) };
            return new SlideRange(indexes.Select(Item));
        }

        public Slide FindBySlideID(int SlideID)
        {
            return Items.FirstOrDefault(s => s.SlideID == SlideID)
                ?? throw new COMException($"No slide has the ID {SlideID}.");
        }

        internal Slide Insert(int index, int slideId, CustomLayout layout)
        {
            if (index < 1 || index > Items.Count + 1)
            {
                throw new COMException($"Index {index} is out of range (1 to {Items.Count + 1}).");
            }
            var slide = new Slide(_presentation, slideId, layout);
            Items.Insert(index - 1, slide);
            _nextSlideId = Math.Max(_nextSlideId, slideId + 1);
            return slide;
        }
    }

    public class Slide
    {
        private readonly Presentation _presentation;
        private SlideRange _notesPage;

        internal Slide(Presentation presentation, int slideId, CustomLayout layout)
        {
            _presentation = presentation;
            SlideID = slideId;
            CustomLayout = layout;
            Shapes = new Shapes(presentation, this);
            Background = new ShapeRange(new[] { new Shape(null, 0, MsoShapeType.msoAutoShape, "Background", 0, 0, presentation.PageSetup.SlideWidth, presentation.PageSetup.SlideHeight) });
        }

        public Application Application => _presentation.Application;

        public int SlideID { get; }

        /// <summary>
        /// The slide's place in the presentation, from 1; 0 once it is deleted (and for a notes page).
        /// </summary>
        public int SlideIndex => _presentation.Slides.Items.IndexOf(this) + 1;

        /// <summary>
        /// Writes a plain file at FileName that names the slide (nothing is rendered).
        /// </summary>
        public void Export(string FileName, string FilterName, int ScaleWidth = 0, int ScaleHeight = 0)
        {
            // FilterName is ignored here; in PowerPoint it picks the image format that is written.
            System.IO.File.WriteAllText(FileName, $"Slide {SlideIndex} (ID {SlideID}) {ScaleWidth}x{ScaleHeight}");
        }

        public Shapes Shapes { get; }

        public Tags Tags { get; } = new Tags();

        public Master Master => _presentation.SlideMaster;

        public CustomLayout CustomLayout { get; set; }

        public ShapeRange Background { get; }

        public MsoTriState DisplayMasterShapes { get; set; } = MsoTriState.msoTrue;

        public MsoTriState FollowMasterBackground { get; set; } = MsoTriState.msoTrue;

        public SlideShowTransition SlideShowTransition { get; } = new SlideShowTransition();

        public TimeLine TimeLine { get; } = new TimeLine();

        public MsoTriState HasNotesPage => MsoTriState.msoTrue;

        /// <summary>
        /// The notes page: a slide image placeholder and, second, the notes text placeholder.
        /// </summary>
        public SlideRange NotesPage
        {
            get
            {
                if (_notesPage == null)
                {
                    var notes = new Slide(_presentation, 0, null);
                    notes.Shapes.AddPlaceholder(PpPlaceholderType.ppPlaceholderMixed);
                    notes.Shapes.AddPlaceholder(PpPlaceholderType.ppPlaceholderBody);
                    _notesPage = new SlideRange(new[] { notes });
                }
                return _notesPage;
            }
        }

        public void Delete()
        {
            // This only drops the slide from the list, and the object stays usable; in PowerPoint,
            // members of a deleted slide raise an error.
            _presentation.Slides.Items.Remove(this);
        }

        /// <summary>
        /// Selects the slide in its presentation's window (as a click on its thumbnail does).
        /// </summary>
        public void Select()
        {
            WindowOf()?.SelectSlides(new SlideRange(new[] { this }));
        }

        internal DocumentWindow WindowOf()
        {
            return Application.Windows.FirstOrDefault(w => w.Presentation == _presentation);
        }

        internal void CopyContentTo(Slide target)
        {
            for (int i = 1; i <= Tags.Count; i++)
            {
                target.Tags.Add(Tags.Name(i), Tags.Value(i));
            }
            foreach (var shape in Shapes.Where(s => s.Type != MsoShapeType.msoPlaceholder))
            {
                shape.CopyTo(target.Shapes);
            }
        }
    }

    public class SlideRange : HostCollection<Slide>
    {
        internal SlideRange(IEnumerable<Slide> slides)
        {
            Items.AddRange(slides);
        }

        /// <summary>
        /// With more than one slide in the range, Shapes and SlideIndex give the first slide's
        /// values here; PowerPoint raises an error for them on a multi-slide range.
        /// </summary>
        public Shapes Shapes => Item(1).Shapes;

        public int SlideIndex => Item(1).SlideIndex;

        /// <summary>
        /// Copies the slides to the host's clipboard, for CommandBars.ExecuteMso("PasteSourceFormatting").
        /// </summary>
        public void Copy()
        {
            Item(1).Application.CopySlides(Items);
        }
    }

    public class Master
    {
        private readonly Presentation _presentation;

        internal Master(Presentation presentation)
        {
            _presentation = presentation;
            CustomLayouts = new CustomLayouts(presentation);
            // There is only the one Blank layout here, while PowerPoint's default master comes
            // with several layouts.
            CustomLayouts.Items.Add(new CustomLayout(presentation) { Name = "Blank" });
        }

        public float Width => _presentation.PageSetup.SlideWidth;

        public float Height => _presentation.PageSetup.SlideHeight;

        public CustomLayouts CustomLayouts { get; }
    }

    public class CustomLayouts : HostCollection<CustomLayout>
    {
        private readonly Presentation _presentation;

        internal CustomLayouts(Presentation presentation)
        {
            _presentation = presentation;
        }

        /// <summary>
        /// A new layout comes with a title placeholder, as PowerPoint's do.
        /// </summary>
        public CustomLayout Add(int Index)
        {
            var layout = new CustomLayout(_presentation) { Name = "Custom Layout" };
            layout.Shapes.AddPlaceholder(PpPlaceholderType.ppPlaceholderTitle);
            // Index is not checked here: a value outside 1 to Count + 1 makes the list throw
            // ArgumentOutOfRangeException, where PowerPoint raises a COM error.
            Items.Insert(Index - 1, layout);
            return layout;
        }
    }

    public class CustomLayout
    {
        internal CustomLayout(Presentation presentation)
        {
            Shapes = new Shapes(presentation, null);
            Background = new ShapeRange(new[] { new Shape(null, 0, MsoShapeType.msoAutoShape, "Background", 0, 0, presentation.PageSetup.SlideWidth, presentation.PageSetup.SlideHeight) });
        }

        public string Name { get; set; }

        public Shapes Shapes { get; }

        public ShapeRange Background { get; }

        public MsoTriState DisplayMasterShapes { get; set; } = MsoTriState.msoTrue;

        public MsoTriState FollowMasterBackground { get; set; } = MsoTriState.msoTrue;
    }

    public class SlideShowTransition
    {
        public MsoTriState Hidden { get; set; } = MsoTriState.msoFalse;

        public MsoTriState AdvanceOnClick { get; set; } = MsoTriState.msoTrue;

        public PpEntryEffect EntryEffect { get; set; } = PpEntryEffect.ppEffectNone;

        public PpTransitionSpeed Speed { get; set; } = PpTransitionSpeed.ppTransitionSpeedMedium;

        public float Duration { get; set; }
    }

    public class TimeLine
    {
        public Sequence MainSequence { get; } = new Sequence();
    }

    public class Sequence : HostCollection<Effect>
    {
        public Effect AddEffect(
            Shape Shape,
            MsoAnimEffect effectId,
            MsoAnimateByLevel Level = MsoAnimateByLevel.msoAnimateLevelNone,
            MsoAnimTriggerType trigger = MsoAnimTriggerType.msoAnimTriggerOnPageClick,
            int Index = -1)
        {
            // effectId, Level and trigger are dropped, so the effect keeps only its shape; in
            // PowerPoint they set the effect's type, its build level and its trigger.
            var effect = new Effect(Shape);
            if (Index < 1 || Index > Items.Count)
            {
                Items.Add(effect);
            }
            else
            {
                Items.Insert(Index - 1, effect);
            }
            return effect;
        }
    }

    public class Effect
    {
        internal Effect(Shape shape)
        {
            Shape = shape;
        }

        public Shape Shape { get; }
    }

    /// <summary>
    /// Name/value pairs; as in PowerPoint, names are kept in upper case and looked up in any case,
    /// and a missing name reads as an empty string.
    /// </summary>
    public class Tags
    {
        private readonly List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();

        public int Count => _items.Count;

        [System.Runtime.CompilerServices.IndexerName("ItemOf")]
        public string this[string Name] => Item(Name);

        public string Item(string Name)
        {
            var index = IndexOf(Name);
            return index < 0 ? string.Empty : _items[index].Value;
        }

        public void Add(string Name, string Value)
        {
            var pair = new KeyValuePair<string, string>(Name.ToUpperInvariant(), Value);
            var index = IndexOf(Name);
            if (index < 0)
            {
                _items.Add(pair);
            }
            else
            {
                _items[index] = pair;
            }
        }

        public void Delete(string Name)
        {
            var index = IndexOf(Name);
            if (index >= 0)
            {
                _items.RemoveAt(index);
            }
        }

        public string Name(int Index)
        {
            return _items[Index - 1].Key;
        }

        public string Value(int Index)
        {
            return _items[Index - 1].Value;
        }

        private int IndexOf(string name)
        {
            return _items.FindIndex(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
