/*
 * Lets subclasses notify listeners of a change through one event that carries no property name.
 */
using System;

namespace Calvodor2.PowerPoint.Helpers
{
    public class PropertyChangedBase
    {
        public event EventHandler PropertyChanged;

        public void RaisePropertyChanged()
        {
            PropertyChanged?.Invoke(this, new EventArgs());
        }
    }
}
