// Stands in for PowerPoint's Table, Rows, Columns, Cell and Borders
// (Microsoft.Office.Interop.PowerPoint): each cell holds a text shape; sizes are plain values.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Table
    {
        private readonly Cell[,] _cells;

        internal Table(int rows, int columns, float width, float height)
        {
            Rows = new Rows();
            Columns = new Columns();
            _cells = new Cell[rows, columns];
            for (int r = 0; r < rows; r++)
            {
                // Row heights and column widths are plain values here, and changing them leaves
                // the cell shapes at their first size; PowerPoint resizes the cells.
                Rows.Items.Add(new Row { Height = height / rows });
                for (int c = 0; c < columns; c++)
                {
                    _cells[r, c] = new Cell(new Shape(null, 0, MsoShapeType.msoAutoShape, $"Cell {r + 1},{c + 1}", 0, 0, width / columns, height / rows));
                }
            }
            for (int c = 0; c < columns; c++)
            {
                Columns.Items.Add(new Column { Width = width / columns });
            }
        }

        public Rows Rows { get; }

        public Columns Columns { get; }

        public Cell Cell(int Row, int Column)
        {
            if (Row < 1 || Row > Rows.Count || Column < 1 || Column > Columns.Count)
            {
                throw new COMException($"Cell ({Row}, {Column}) is out of range.");
            }
            return _cells[Row - 1, Column - 1];
        }

        /// <summary>
        /// This does nothing here; in PowerPoint it applies the table style with the given ID.
        /// </summary>
        public void ApplyStyle(string StyleID = "", bool SaveFormatting = false)
        {
        }
    }

    public class Rows : HostCollection<Row>
    {
    }

    public class Row
    {
        public float Height { get; set; }
    }

    public class Columns : HostCollection<Column>
    {
    }

    public class Column
    {
        public float Width { get; set; }
    }

    public class Cell
    {
        internal Cell(Shape shape)
        {
            Shape = shape;
        }

        public Shape Shape { get; }

        public Borders Borders { get; } = new Borders();
    }

    public class Borders
    {
        private readonly Dictionary<PpBorderType, LineFormat> _borders = new Dictionary<PpBorderType, LineFormat>();

        public LineFormat this[PpBorderType BorderType]
        {
            get
            {
                if (!_borders.TryGetValue(BorderType, out var line))
                {
                    line = new LineFormat();
                    _borders[BorderType] = line;
                }
                return line;
            }
        }
    }
}
