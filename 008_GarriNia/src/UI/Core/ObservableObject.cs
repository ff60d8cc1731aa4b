using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GarriNia.UI.Core
{
    /// <summary>
    /// Base for view models; raising with a null name refreshes every binding.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Wird aufgerufen, wenn sich eine Eigenschaft ändert.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sendet die Benachrichtigung, dass sich eine Eigenschaft geändert hat.
        /// </summary>
        /// <param name="name">Name der Eigenschaft (wird automatisch ausgefüllt).</param>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            // Copies the handler before invoking, so a subscriber removed concurrently does not
            // cause a null call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
