using System.Windows;
using System.Windows.Controls;

namespace GarriNia.UI.Core
{
    /// <summary>
    /// Attached property that collapses a Border when none of its content counts as visible, and
    /// shows it again when content returns.
    /// </summary>
    public static class BorderBehavior
    {
        public static readonly DependencyProperty HideIfEmptyProperty =
            DependencyProperty.RegisterAttached("HideIfEmpty", typeof(bool), typeof(BorderBehavior),
                new UIPropertyMetadata(false, OnHideIfEmptyChanged));

        public static bool GetHideIfEmpty(DependencyObject obj) => (bool)obj.GetValue(HideIfEmptyProperty);
        public static void SetHideIfEmpty(DependencyObject obj, bool value) => obj.SetValue(HideIfEmptyProperty, value);

        private static void OnHideIfEmptyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Wir arbeiten nur mit Borders
            if (d is Border border && (bool)e.NewValue)
            {
                // Wir hängen uns in das LayoutUpdated Event.
                // Das passiert automatisch, sobald sich der Inhalt oder die Sichtbarkeit anderer Elemente ändert.
                border.LayoutUpdated += (s, args) => UpdateBorderVisibility(border);
            }
        }

        private static void UpdateBorderVisibility(Border border)
        {
            // A border with no child keeps its current visibility.
            if (border.Child == null) return;

            // Rekursiv prüfen, ob IRGENDEIN Kind noch sichtbar ist
            bool hasVisibleContent = CheckVisibilityRecursive(border.Child);

            var newVisibility = hasVisibleContent ? Visibility.Visible : Visibility.Collapsed;

            // Nur ändern, wenn nötig (verhindert Loops)
            if (border.Visibility != newVisibility)
            {
                border.Visibility = newVisibility;
            }
        }

        private static bool CheckVisibilityRecursive(UIElement element)
        {
            // Collapsed and Hidden both count as invisible.
            if (element == null || element.Visibility != Visibility.Visible) return false;

            // Separatoren zählen nicht als sichtbarer Inhalt.
            if (element is Separator) return false;

            // Reine TextBlöcke (z.B. "Erforderlich!") zählen ebenfalls nicht als sichtbarer Inhalt.
            if (element is TextBlock) return false;

            if (element is Panel panel)
            {
                foreach (UIElement child in panel.Children)
                {
                    if (CheckVisibilityRecursive(child))
                        return true; // Ein sichtbares Kind gefunden -> Wir sind sichtbar
                }
                return false; // Alle Kinder unsichtbar
            }

            // Non-UIElement content, such as a plain string, counts as empty.
            if (element is ContentControl cc)
            {
                return cc.Content is UIElement contentEl && CheckVisibilityRecursive(contentEl);
            }

            // Any other visible element, such as a TextBox, counts as content.
            return true;
        }
    }
}
