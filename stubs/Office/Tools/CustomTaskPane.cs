// Stands in for VSTO's custom task panes (Microsoft.Office.Tools.CustomTaskPane and
// CustomTaskPaneCollection): each pane holds its control and its settings; there is no PowerPoint
// window to dock it into.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public class CustomTaskPane : IDisposable
    {
        internal CustomTaskPane(UserControl control)
        {
            Control = control;
        }

        public UserControl Control { get; private set; }

        public int Width { get; set; } = 300;

        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;

        public bool Visible { get; set; }

        public void Dispose()
        {
            Control?.Dispose();
            Control = null;
        }
    }

    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        /// <summary>
        /// The title is ignored in this stub and the pane has no Title property, unlike VSTO, where
        /// the pane keeps the title and shows it as its caption.
        /// </summary>
        public CustomTaskPane Add(UserControl control, string title)
        {
            var pane = new CustomTaskPane(control);
            _panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            return _panes.Remove(customTaskPane);
        }

        public IEnumerator<CustomTaskPane> GetEnumerator()
        {
            return _panes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            foreach (var pane in _panes)
            {
                pane.Dispose();
            }
            _panes.Clear();
        }
    }
}
