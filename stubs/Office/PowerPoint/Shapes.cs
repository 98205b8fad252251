// Stands in for PowerPoint's Shapes, Shape, ShapeRange and FreeformBuilder
// (Microsoft.Office.Interop.PowerPoint): shapes are plain geometry, names, tags, text, tables and
// formats; pictures keep the size read from their file, nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Shapes : HostCollection<Shape>
    {
        private readonly Presentation _presentation;
        private int _nextId = 2;

        internal Shapes(Presentation presentation, Slide slide)
        {
            _presentation = presentation;
            Slide = slide;
        }

        internal Slide Slide { get; }

        /// <summary>
        /// By index from 1, or by name.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("ItemOf")]
        public Shape this[object Index] => Item(Index);

        public Shape Item(object Index)
        {
            if (Index is string name)
            {
                return Items.FirstOrDefault(s => s.Name == name)
                    ?? throw new COMException($"Item {name} not found in the Shapes collection.");
            }
            return base.Item(Convert.ToInt32(Index));
        }

        public MsoTriState HasTitle => Title == null ? MsoTriState.msoFalse : MsoTriState.msoTrue;

        public Shape Title => Items.FirstOrDefault(s => s.PlaceholderFormat?.Type == PpPlaceholderType.ppPlaceholderTitle);

        public Shape AddShape(MsoAutoShapeType Type, float Left, float Top, float Width, float Height)
        {
            // Any autoshape other than an oval is named Rectangle here, where PowerPoint names
            // each after its own type.
            var shape = New(MsoShapeType.msoAutoShape, Type == MsoAutoShapeType.msoShapeOval ? "Oval" : "Rectangle", Left, Top, Width, Height);
            shape.AutoShapeType = Type;
            return shape;
        }

        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            // Orientation is ignored here; PowerPoint uses it for the direction of the text.
            var shape = New(MsoShapeType.msoTextBox, "TextBox", Left, Top, Width, Height);
            shape.Fill.Visible = MsoTriState.msoFalse;
            shape.Line.Visible = MsoTriState.msoFalse;
            return shape;
        }

        public Shape AddLine(float BeginX, float BeginY, float EndX, float EndY)
        {
            // Only the bounding box is kept, so a line's direction is lost; PowerPoint records it
            // with flips.
            var shape = New(MsoShapeType.msoLine, "Straight Connector", Math.Min(BeginX, EndX), Math.Min(BeginY, EndY), Math.Abs(EndX - BeginX), Math.Abs(EndY - BeginY));
            shape.Fill.Visible = MsoTriState.msoFalse;
            return shape;
        }

        /// <summary>
        /// A Width or Height of -1 takes the picture's own size (pixels at 96 dpi, in points).
        /// </summary>
        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1)
        {
            if (!File.Exists(FileName))
            {
                throw new COMException($"The specified file wasn't found: {FileName}");
            }
            var size = PictureSize(FileName);
            var shape = New(MsoShapeType.msoPicture, "Picture", Left, Top, Width < 0 ? size.Width : Width, Height < 0 ? size.Height : Height);
            shape.OriginalWidth = size.Width;
            shape.OriginalHeight = size.Height;
            shape.Line.Visible = MsoTriState.msoFalse;
            // An unlinked picture gets a null LinkFormat here, where PowerPoint throws when
            // LinkFormat is read on a shape that is not linked.
            shape.LinkFormat = LinkToFile == MsoTriState.msoTrue ? new LinkFormat { SourceFullName = FileName } : null;
            return shape;
        }

        public Shape AddPicture2(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1, MsoPictureCompress compress = MsoPictureCompress.msoPictureCompressDocDefault)
        {
            // compress is ignored here; PowerPoint uses it to decide how the picture is
            // compressed.
            return AddPicture(FileName, LinkToFile, SaveWithDocument, Left, Top, Width, Height);
        }

        /// <summary>
        /// -1 for a place or size takes PowerPoint's default: the table centred, 80% of the slide wide,
        /// 40 points a row.
        /// </summary>
        public Shape AddTable(int NumRows, int NumColumns, float Left = -1, float Top = -1, float Width = -1, float Height = -1)
        {
            var width = Width < 0 ? _presentation.PageSetup.SlideWidth * 0.8f : Width;
            var height = Height < 0 ? NumRows * 40f : Height;
            var left = Left < 0 ? (_presentation.PageSetup.SlideWidth - width) / 2 : Left;
            var top = Top < 0 ? (_presentation.PageSetup.SlideHeight - height) / 2 : Top;
            var shape = New(MsoShapeType.msoTable, "Table", left, top, width, height);
            shape.Table = new Table(NumRows, NumColumns, width, height);
            return shape;
        }

        /// <summary>
        /// -1 for a place or size takes the whole slide.
        /// </summary>
        public Shape AddPlaceholder(PpPlaceholderType Type, float Left = -1, float Top = -1, float Width = -1, float Height = -1)
        {
            // A new placeholder of any type is made at the given place, where PowerPoint's
            // AddPlaceholder restores one deleted from the slide's layout.
            var shape = New(MsoShapeType.msoPlaceholder, Type == PpPlaceholderType.ppPlaceholderTitle ? "Title" : "Placeholder",
                Left < 0 ? 0 : Left, Top < 0 ? 0 : Top,
                Width < 0 ? _presentation.PageSetup.SlideWidth : Width, Height < 0 ? _presentation.PageSetup.SlideHeight : Height);
            shape.PlaceholderFormat = new PlaceholderFormat { Type = Type, ContainedType = MsoShapeType.msoAutoShape };
            return shape;
        }

        public FreeformBuilder BuildFreeform(MsoEditingType EditingType, float X1, float Y1)
        {
            return new FreeformBuilder(this, X1, Y1);
        }

        /// <summary>
        /// The add-in pastes only ink here (strokes it copied as "Ink Serialized Format"): one ink
        /// shape, placed and sized by the caller.
        /// </summary>
        public ShapeRange Paste()
        {
            // The clipboard is not read: each call adds one zero-sized ink shape whatever was
            // copied, where PowerPoint pastes the clipboard's contents.
            return new ShapeRange(new[] { New(MsoShapeType.msoInk, "Ink", 0, 0, 0, 0) });
        }

        /// <summary>
        /// With no index, every shape; else the shapes named or numbered (one, or an array).
        /// </summary>
        public ShapeRange Range(object Index = null)
        {
            if (Index == null)
            {
                return new ShapeRange(Items);
            }
            var keys = Index is Array array ? array.Cast<object>() : new[] { Index };
            return new ShapeRange(keys.Select(Item).ToList());
        }

        internal Shape New(MsoShapeType type, string kind, float left, float top, float width, float height)
        {
            var id = _nextId++;
            var shape = new Shape(this, id, type, $"{kind} {id - 1}", left, top, width, height);
            Items.Add(shape);
            return shape;
        }

        /// <summary>
        /// An SVG's size is that of its width and height attributes (pixels); other files are read
        /// as images.
        /// </summary>
        private static System.Drawing.SizeF PictureSize(string fileName)
        {
            if (fileName.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
            {
                var svg = System.Xml.Linq.XElement.Load(fileName);
                Func<string, float> points = name => float.Parse((string)svg.Attribute(name), System.Globalization.CultureInfo.InvariantCulture) * 72f / 96f;
                return new System.Drawing.SizeF(points("width"), points("height"));
            }
            using (var image = System.Drawing.Image.FromFile(fileName))
            {
                return new System.Drawing.SizeF(image.Width * 72f / 96f, image.Height * 72f / 96f);
            }
        }
    }

    public class Shape
    {
        private readonly Shapes _parent;
        private float _width;
        private float _height;
        private string _text = string.Empty;

        internal Shape(Shapes parent, int id, MsoShapeType type, string name, float left, float top, float width, float height)
        {
            _parent = parent;
            Id = id;
            Type = type;
            Name = name;
            Left = left;
            Top = top;
            _width = width;
            _height = height;
            OriginalWidth = width;
            OriginalHeight = height;
            TextFrame = new TextFrame(this, () => _text, value => _text = value);
            TextFrame2 = new TextFrame2(() => _text, value => _text = value);
        }

        public int Id { get; }

        public string Name { get; set; }

        public MsoShapeType Type { get; internal set; }

        /// <summary>
        /// The file a picture is linked to; null for a picture that is not linked.
        /// </summary>
        public LinkFormat LinkFormat { get; internal set; }

        public MsoAutoShapeType AutoShapeType { get; set; } = MsoAutoShapeType.msoShapeRectangle;

        public float Left { get; set; }

        public float Top { get; set; }

        /// <summary>
        /// With the aspect ratio locked, a new width scales the height too.
        /// </summary>
        public float Width
        {
            get => _width;
            set
            {
                if (IsAspectLocked && _width > 0) _height *= value / _width;
                _width = value;
            }
        }

        /// <summary>
        /// With the aspect ratio locked, a new height scales the width too.
        /// </summary>
        public float Height
        {
            get => _height;
            set
            {
                if (IsAspectLocked && _height > 0) _width *= value / _height;
                _height = value;
            }
        }

        public float Rotation { get; set; }

        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;

        public MsoTriState LockAspectRatio { get; set; } = MsoTriState.msoFalse;

        public Tags Tags { get; } = new Tags();

        /// <summary>
        /// A freeform reports no text frame here, though in PowerPoint a freeform can hold text.
        /// </summary>
        public MsoTriState HasTextFrame =>
            Type == MsoShapeType.msoAutoShape || Type == MsoShapeType.msoTextBox || Type == MsoShapeType.msoPlaceholder
                ? MsoTriState.msoTrue
                : MsoTriState.msoFalse;

        public TextFrame TextFrame { get; }

        public TextFrame2 TextFrame2 { get; }

        public MsoTriState HasTable => Table == null ? MsoTriState.msoFalse : MsoTriState.msoTrue;

        public Table Table { get; internal set; }

        public FillFormat Fill { get; } = new FillFormat();

        public LineFormat Line { get; } = new LineFormat();

        public ShadowFormat Shadow { get; } = new ShadowFormat();

        public Adjustments Adjustments { get; } = new Adjustments();

        public PlaceholderFormat PlaceholderFormat { get; internal set; }

        /// <summary>
        /// msoTrue for a shape inside a group; ParentGroup is then the group.
        /// </summary>
        public MsoTriState Child => ParentGroup == null ? MsoTriState.msoFalse : MsoTriState.msoTrue;

        public Shape ParentGroup { get; internal set; }

        internal List<Shape> GroupMembers { get; } = new List<Shape>();

        /// <summary>
        /// The size it was added with; for a picture, that of its file.
        /// </summary>
        internal float OriginalWidth { get; set; }

        internal float OriginalHeight { get; set; }

        private bool IsAspectLocked => LockAspectRatio == MsoTriState.msoTrue || LockAspectRatio == MsoTriState.msoCTrue;

        public void ScaleHeight(float Factor, MsoTriState RelativeToOriginalSize, MsoScaleFrom fScale = MsoScaleFrom.msoScaleFromTopLeft)
        {
            var oldWidth = _width;
            var oldHeight = _height;
            // Scaling by original size works on any shape here, using its size when added;
            // PowerPoint allows it only for pictures and OLE objects.
            Height = (RelativeToOriginalSize == MsoTriState.msoTrue ? OriginalHeight : _height) * Factor;
            Anchor(oldWidth, oldHeight, fScale);
        }

        public void ScaleWidth(float Factor, MsoTriState RelativeToOriginalSize, MsoScaleFrom fScale = MsoScaleFrom.msoScaleFromTopLeft)
        {
            var oldWidth = _width;
            var oldHeight = _height;
            Width = (RelativeToOriginalSize == MsoTriState.msoTrue ? OriginalWidth : _width) * Factor;
            Anchor(oldWidth, oldHeight, fScale);
        }

        public void ZOrder(MsoZOrderCmd ZOrderCmd)
        {
            if (_parent == null) return;
            var items = _parent.Items;
            var index = items.IndexOf(this);
            items.Remove(this);
            switch (ZOrderCmd)
            {
                case MsoZOrderCmd.msoBringToFront: items.Add(this); break;
                case MsoZOrderCmd.msoSendToBack: items.Insert(0, this); break;
                case MsoZOrderCmd.msoBringForward: items.Insert(Math.Min(index + 1, items.Count), this); break;
                default: items.Insert(Math.Max(index - 1, 0), this); break;
            }
        }

        /// <summary>
        /// Writes a plain file at PathName that names the shape (nothing is rendered).
        /// </summary>
        public void Export(string PathName, PpShapeFormat Filter, int ScaleWidth = 0, int ScaleHeight = 0)
        {
            System.IO.File.WriteAllText(PathName, $"Shape {Name} ({Filter})");
        }

        public void Delete()
        {
            if (_parent == null) return;
            // A shape inside a group is no longer in its slide's list, so here it stays in the
            // group, where PowerPoint removes it.
            _parent.Items.Remove(this);
            _parent.Slide?.TimeLine.MainSequence.Items.RemoveAll(e => e.Shape == this);
        }

        /// <summary>
        /// Selects the shape in its slide's window (as a click on it does); Replace msoFalse adds
        /// it to the shapes already selected.
        /// </summary>
        public void Select(MsoTriState Replace = MsoTriState.msoTrue)
        {
            _parent?.Slide?.WindowOf()?.SelectShape(this, Replace != MsoTriState.msoFalse);
        }

        internal Slide Slide => _parent?.Slide;

        internal Shape CopyTo(Shapes target)
        {
            var copy = target.New(Type, "Shape", Left, Top, _width, _height);
            copy.Name = Name;
            copy.AutoShapeType = AutoShapeType;
            copy.Rotation = Rotation;
            copy.PlaceholderFormat = PlaceholderFormat;
            copy._text = _text;
            for (int i = 1; i <= Tags.Count; i++)
            {
                copy.Tags.Add(Tags.Name(i), Tags.Value(i));
            }
            return copy;
        }

        private void Anchor(float oldWidth, float oldHeight, MsoScaleFrom from)
        {
            if (from == MsoScaleFrom.msoScaleFromTopLeft) return;
            var share = from == MsoScaleFrom.msoScaleFromMiddle ? 0.5f : 1f;
            Left -= (_width - oldWidth) * share;
            Top -= (_height - oldHeight) * share;
        }
    }

    /// <summary>
    /// Several shapes at once: reading a property reads the first shape, setting one sets it on all.
    /// </summary>
    public class ShapeRange : HostCollection<Shape>
    {
        internal ShapeRange(IEnumerable<Shape> shapes)
        {
            Items.AddRange(shapes);
        }

        public string Name
        {
            get => Item(1).Name;
            set => Items.ForEach(s => s.Name = value);
        }

        public float Left
        {
            get => Item(1).Left;
            set => Items.ForEach(s => s.Left = value);
        }

        public float Top
        {
            get => Item(1).Top;
            set => Items.ForEach(s => s.Top = value);
        }

        public float Width
        {
            get => Item(1).Width;
            set => Items.ForEach(s => s.Width = value);
        }

        public float Height
        {
            get => Item(1).Height;
            set => Items.ForEach(s => s.Height = value);
        }

        public MsoTriState LockAspectRatio
        {
            get => Item(1).LockAspectRatio;
            set => Items.ForEach(s => s.LockAspectRatio = value);
        }

        /// <summary>
        /// Only the first shape's fill comes back, so a change made through it reaches that shape
        /// alone, where PowerPoint applies it to every shape in the range.
        /// </summary>
        public FillFormat Fill => Item(1).Fill;

        /// <summary>
        /// Likewise only the first shape's line.
        /// </summary>
        public LineFormat Line => Item(1).Line;

        public void ScaleHeight(float Factor, MsoTriState RelativeToOriginalSize, MsoScaleFrom fScale = MsoScaleFrom.msoScaleFromTopLeft)
        {
            Items.ForEach(s => s.ScaleHeight(Factor, RelativeToOriginalSize, fScale));
        }

        /// <summary>
        /// Puts the shapes into one group shape on their slide, in their place.
        /// </summary>
        public Shape Group()
        {
            var first = Item(1);
            var shapes = first.Slide.Shapes;
            var left = Items.Min(s => s.Left);
            var top = Items.Min(s => s.Top);
            var group = shapes.New(MsoShapeType.msoGroup, "Group", left, top, Items.Max(s => s.Left + s.Width) - left, Items.Max(s => s.Top + s.Height) - top);
            foreach (var shape in Items)
            {
                shapes.Items.Remove(shape);
                shape.ParentGroup = group;
                group.GroupMembers.Add(shape);
            }
            return group;
        }
    }

    public class FreeformBuilder
    {
        private readonly Shapes _shapes;
        private readonly List<System.Drawing.PointF> _points = new List<System.Drawing.PointF>();

        internal FreeformBuilder(Shapes shapes, float x1, float y1)
        {
            _shapes = shapes;
            _points.Add(new System.Drawing.PointF(x1, y1));
        }

        public void AddNodes(MsoSegmentType SegmentType, MsoEditingType EditingType, float X1, float Y1, float X2 = 0, float Y2 = 0, float X3 = 0, float Y3 = 0)
        {
            // Only (X1, Y1) is kept; the other points and the segment and editing types are
            // dropped, where PowerPoint uses them to draw curved segments.
            _points.Add(new System.Drawing.PointF(X1, Y1));
        }

        public Shape ConvertToShape()
        {
            var left = _points.Min(p => p.X);
            var top = _points.Min(p => p.Y);
            return _shapes.New(MsoShapeType.msoFreeform, "Freeform", left, top, _points.Max(p => p.X) - left, _points.Max(p => p.Y) - top);
        }
    }

    public class PlaceholderFormat
    {
        public PpPlaceholderType Type { get; internal set; }

        public MsoShapeType ContainedType { get; internal set; }
    }

    public class Adjustments
    {
        private readonly Dictionary<int, float> _values = new Dictionary<int, float>();

        public float this[int Index]
        {
            // An adjustment never set reads 0 here, where PowerPoint gives the autoshape's own
            // default and fails for an index the shape lacks.
            get => _values.TryGetValue(Index, out var value) ? value : 0f;
            set => _values[Index] = value;
        }
    }

    public class LinkFormat
    {
        public string SourceFullName { get; set; }
    }
}
