// Stands in for VSTO's AddInBase, the base of an add-in's ThisAddIn: the host's task panes, and the
// Startup and Shutdown events that the VSTO runtime raises when the host loads and unloads the add-in.
using System;

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase
    {
        protected AddInBase()
        {
            CustomTaskPanes = new CustomTaskPaneCollection();
        }

        public CustomTaskPaneCollection CustomTaskPanes { get; }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>
        /// The runtime's part when the host loads the add-in.
        /// </summary>
        public void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The runtime's part when the host unloads the add-in; the task panes go with it.
        /// </summary>
        public void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
            CustomTaskPanes.Dispose();
        }
    }
}
