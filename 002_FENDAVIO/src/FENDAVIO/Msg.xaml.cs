/*
 * Backs a yes/no message window that shows the given title and message and reports the user's
 * choice through DialogResult. The window can be dragged from its outer grid, and anim plays an
 * entry effect on mainGrid. The effect fades the grid from transparent to opaque and slides its
 * left margin from 50 to 0 over 0.3 seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace FENDAVIO
{
    /// <summary>
    /// Interaction logic for Msg.xaml
    /// </summary>
    public partial class Msg : Window
    {
        /// <summary>
        /// The title text goes both to the element named title and to the window's own Title. The
        /// message goes to the element named MessageBox, which hides the WPF MessageBox class
        /// inside this class.
        /// </summary>
        public Msg(string Message, string Title)
        {
            this.Activate();
            // Topmost keeps the dialog above other normal windows even after another window is
            // activated.
            this.Topmost = true;
            InitializeComponent();
            title.Text = Title;
            this.Title = Title;
            MessageBox.Text = Message;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is only allowed on a window opened with ShowDialog, where it
            // ends the dialog and hands false back to the caller; otherwise WPF throws.
            this.DialogResult = false;
            this.Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void motherGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is pressed, so the
            // empty catch absorbs right or middle clicks on the grid.
            try { this.DragMove(); }
            catch { }
        }

        public void anim()
        {
            this.mainGrid.Opacity = 0;
            System.Windows.Media.Animation.DoubleAnimation anim1 = new System.Windows.Media.Animation.DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            this.mainGrid.BeginAnimation(UIElement.OpacityProperty, anim1);

            // This second opacity animation replaces the first one on the same property, so one
            // 0-to-1 fade runs.
            System.Windows.Media.Animation.DoubleAnimation anim2 = new System.Windows.Media.Animation.DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            this.mainGrid.BeginAnimation(UIElement.OpacityProperty, anim2);

            float seconds = 0.30f;

            Thickness StartMargin = new Thickness(50, 0, 0, 0);

            ThicknessAnimation thicknessAnimation2 = new ThicknessAnimation()
            {
                Duration = TimeSpan.FromSeconds(seconds),
                From = StartMargin,
                To = (new Thickness(0, 0, 0, 0))
            };

            // The storyboard finds mainGrid by name in this window's name scope, which is why
            // Begin is given this window.
            Storyboard.SetTargetName(thicknessAnimation2, "mainGrid");
            // Use the FrameworkElement.MarginProperty as the target property
            Storyboard.SetTargetProperty(thicknessAnimation2, new PropertyPath(FrameworkElement.MarginProperty));

            // Create a storyboard to contain the animations.
            Storyboard marginStoryboard = new Storyboard();
            marginStoryboard.Children.Add(thicknessAnimation2);
            marginStoryboard.Begin(this);
        }
    }
}
