using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media; // Wichtig für VisualTreeHelper
using System.Windows.Input;

namespace GarriNia.UI.Core
{
    public static class TextBoxBehavior
    {
        /// <summary>
        /// Attached to a TextBox or to a container holding one; limits input to digits with at most
        /// one decimal separator.
        /// </summary>
        public static readonly DependencyProperty IsNumericOnlyProperty =
            DependencyProperty.RegisterAttached("IsNumericOnly", typeof(bool), typeof(TextBoxBehavior),
                new UIPropertyMetadata(false, OnIsNumericOnlyChanged));

        public static bool GetIsNumericOnly(DependencyObject obj) => (bool)obj.GetValue(IsNumericOnlyProperty);
        public static void SetIsNumericOnly(DependencyObject obj, bool value) => obj.SetValue(IsNumericOnlyProperty, value);

        // Wird aufgerufen, wenn die Property gesetzt wird
        private static void OnIsNumericOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool isNumeric = (bool)e.NewValue;

            // Falls es direkt eine TextBox ist
            if (d is TextBox textBox)
            {
                AttachOrDetach(textBox, isNumeric);
                return;
            }

            // Falls es ein Container ist (Border, Grid, etc.), suchen wir das Kind beim Laden
            if (d is FrameworkElement element)
            {
                // On containers the TextBox is found only at Loaded, since the visual tree does
                // not exist earlier.
                if (isNumeric)
                    element.Loaded += Element_Loaded;
                else
                {
                    element.Loaded -= Element_Loaded;
                    // A TextBox restricted at an earlier Loaded is released as well.
                    var innerTextBox = FindVisualChild<TextBox>(element);
                    if (innerTextBox != null)
                        AttachOrDetach(innerTextBox, false);
                }
            }
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                // Only the first TextBox found, depth first, is restricted.
                var textBox = FindVisualChild<TextBox>(element);
                if (textBox != null)
                {
                    // Loaded can fire more than once, such as on re-parenting, and each time adds
                    // handlers again.
                    AttachOrDetach(textBox, true);
                }
            }
        }

        private static void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Hole, was der User tippt
                var input = e.Text;

                // 1. Fall: Der User tippt einen Punkt
                if (input == ".")
                {
                    // Wir bauen den Text so, als ob das Komma schon da wäre
                    string potentialText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength)
                                           .Insert(textBox.SelectionStart, ",");

                    if (IsTextAllowed(potentialText))
                    {
                        // Setze den Text direkt manuell und verschiebe den Cursor
                        int selectionStart = textBox.SelectionStart;
                        textBox.Text = potentialText;
                        // Setting Text moves the caret, so it is put back just after the inserted
                        // comma.
                        textBox.CaretIndex = selectionStart + 1;
                    }

                    // In allen Fällen (erlaubt oder nicht) verhindern wir das "." Zeichen,
                    // da wir es (ggf.) schon manuell ersetzt haben.
                    e.Handled = true;
                    return;
                }

                // 2. Fall: Normale Zahl oder Komma tippen
                string textToValidate = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength)
                                        .Insert(textBox.SelectionStart, input);

                e.Handled = !IsTextAllowed(textToValidate);
            }
        }

        /// <summary>
        /// Empty text is allowed, as are "," and "5,"; "1,2,3" and "-1" are not.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            // ^[0-9]* -> Zahlen am Anfang
            // [.,]    -> Optional ein Komma oder Punkt
            // [0-9]*  -> Zahlen danach
            return Regex.IsMatch(text, @"^[0-9]*([.,][0-9]*)?$");
        }

        // Verhindert das Einfügen von nicht numerischen Zeichen per Paste
        // Beispiel: Text in der Zwischenablage "12,5" oder "12.5" darf eingefügt werden.
        // "ABC" wird nicht eingefügt.
        private static void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));

                var textBox = sender as TextBox;
                if (textBox != null)
                {
                    // Vorschau des neuen Textes, würde die Einfügung so erlaubt sein?
                    var newText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength)
                                                .Insert(textBox.SelectionStart, text);

                    if (!IsTextAllowed(newText))
                    {
                        e.CancelCommand();
                    }
                }
            }
            else
            {
                // Non-text paste data is always rejected.
                e.CancelCommand();
            }
        }

        private static void AttachOrDetach(TextBox textBox, bool attach)
        {
            if (attach)
            {
                textBox.PreviewTextInput += TextBox_PreviewTextInput;
                DataObject.AddPastingHandler(textBox, TextBoxPasting);
            }
            else
            {
                textBox.PreviewTextInput -= TextBox_PreviewTextInput;
                DataObject.RemovePastingHandler(textBox, TextBoxPasting);
            }
        }

        // Hilfsmethode zum rekursiven suchen der TextBox im Design (z.B. in einem Grid)
        private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild)
                    return typedChild;

                var result = FindVisualChild<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
