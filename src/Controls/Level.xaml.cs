/*
 * Builds an animated banner for a level. Once the XAML is loaded, ten bubble ellipses are added to
 * the cnvBubbles canvas. Each bubble has its own endlessly repeating storyboard that lifts it from
 * top 200 to 0 while fading it out. All bubbles share one stroke brush and one fill brush, and the
 * LevelNumber setter writes the same caption into both level text blocks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace SnailQuest.Controls
{
    /// <summary>
    /// Interaction logic for Level.xaml
    /// </summary>
    public partial class Level : UserControl
    {
        /// <summary>
        /// One entry per bubble, added in step with storyBoards, so index i pairs a bubble with its
        /// storyboard.
        /// </summary>
        private List<Ellipse> bubbles = new List<Ellipse>();
        private List<Storyboard> storyBoards = new List<Storyboard>();

        TimeSpan ts = TimeSpan.FromMilliseconds(3000);


        public Level()
        {
            // InitializeComponent must run first because it connects cnvBubbles, which
            // CreateBubbles adds children to.
            InitializeComponent();
            CreateBubbles();
        }

        private void CreateBubbles()
        {
            // Both brushes are created once and shared by all ten bubbles.
            var strokeBrush = new LinearGradientBrush() {
                StartPoint = new Point(1, 0),
                EndPoint = new Point(0, 1)
            };
            strokeBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0, 32, 64), 0.0));
            strokeBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, 255, 255, 255), 1.0));

            var fillBrush = new RadialGradientBrush() {
                Center = new Point(0.25, 0.75), RadiusX = 0.3, RadiusY = 0.2, GradientOrigin = new Point(0.35, 0.75) };
            fillBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 255, 255, 255), 0.0));
            fillBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, 255, 255, 255), 1.0));

            for (int i = 0; i < 10; i++)
            {
                // Size cycles through 10, 20, 30 and 40 px with i % 4, and duration steps from
                // 1000 to 4000 ms with i % 7. For i = 5 that gives a 20 px bubble lasting 3500 ms.
                int size = 10 + (i % 4) * 10;
                int duration = 1000 + (i % 7) * 500;

                Ellipse dot = new Ellipse() { 
                    Width = size, Height = size,
                    Stroke = strokeBrush,
                    Fill = fillBrush,
                    StrokeThickness = 3
                };

                // These local values halve size with integer division, so i = 5 with size 20 gives
                // left 350 and top 30. Once the storyboard runs, its animated Left and Top take
                // precedence over them.
                dot.SetValue(Canvas.LeftProperty, i * (80d - size / 2));
                dot.SetValue(Canvas.TopProperty, 40d - size / 2 );
                cnvBubbles.Children.Add(dot);

                // From equals To, so this pins the bubble horizontally at 40 * i px (200 for i =
                // 5) while the vertical animation moves it.
                var animationX = new DoubleAnimation()
                {
                    From = 40 * i,
                    To = 40 * i,
                    Duration = TimeSpan.FromMilliseconds(duration)
                };

                // Top goes from 200 to 0, so the bubble rises over its duration while its opacity
                // falls from 1 to 0.
                var animationY = new DoubleAnimation()
                {
                    From = 200,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(duration) 
                };

                var animationFade = new DoubleAnimation()
                {
                    From = 1,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(duration)
                };

                Storyboard.SetTarget(animationX, dot);
                Storyboard.SetTargetProperty(animationX, new PropertyPath("(Canvas.Left)"));

                Storyboard.SetTarget(animationY, dot);
                Storyboard.SetTargetProperty(animationY, new PropertyPath("(Canvas.Top)"));

                Storyboard.SetTarget(animationFade, dot);
                Storyboard.SetTargetProperty(animationFade, new PropertyPath("Opacity"));

                animationX.EasingFunction = new BackEase() { Amplitude = 0.5, EasingMode = EasingMode.EaseOut };
                animationY.EasingFunction = new BackEase() { Amplitude = 0.5, EasingMode = EasingMode.EaseOut };

                var sb = new Storyboard();
                sb.Children.Add(animationX);
                sb.Children.Add(animationY);
                sb.Children.Add(animationFade);
                // Forever repeats the rise and fade, and the differing durations keep the bubbles
                // out of step with each other.
                sb.RepeatBehavior = RepeatBehavior.Forever;

                bubbles.Add(dot);
                storyBoards.Add(sb);

                sb.Begin();
            }
        }

        public int LevelNumber
        {
            set
            {
                // Write-only. Setting 5 shows "Level 5" in both text blocks.
                this.txtLevel1.Text = this.txtLevel2.Text = String.Format("Level {0}", value);
            }
        }
    }
}
