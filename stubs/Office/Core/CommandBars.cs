// Stands in for Office core's CommandBars: ExecuteMso runs the commands the host knows
// (PowerPoint's Application hands it those).
using System;

namespace Microsoft.Office.Core
{
    public class CommandBars
    {
        private readonly Action<string> _execute;

        internal CommandBars(Action<string> execute)
        {
            _execute = execute;
        }

        public void ExecuteMso(string idMso)
        {
            _execute(idMso);
        }
    }
}
