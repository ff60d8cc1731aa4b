using System;
using System.Windows.Input;

namespace GarriNia.UI.Core
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Erstellt einen neuen Command.
        /// </summary>
        /// <param name="execute">Die Aktion, die ausgeführt werden soll (z.B. Speichern).</param>
        /// <param name="canExecute">Optional: Eine Bedingung, ob der Button aktiv ist oder nicht.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            // Rejects a null action at construction rather than at the first click.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        // Standard-Methode: Darf der Command ausgeführt werden?
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return _canExecute == null || _canExecute(parameter);
        }

        // Standard-Methode: Wird beim Klick ausgeführt
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        // Integration in den WPF CommandManager.
        // Das sorgt dafür, dass WPF die Buttons automatisch aktualisiert (z.B. wenn Texteingaben gültig werden).
        public event EventHandler CanExecuteChanged
        {
            // Re-evaluation is driven by WPF's global requery, so it happens after input and focus
            // changes, not when view model data changes on its own.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
