/*
 * Places a pearl on a maze grid of 60 px cells and maps its position back to a cell. PlaceAt makes
 * the control visible and pins its Canvas.Left and Top to the cell origin plus a 15 px inset,
 * using a zero-length storyboard. GetCellPoint divides that position by the cell width to recover
 * the cell, and GetRect reports the control's bounds in a given canvas's coordinates.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;

namespace SnailQuest.Controls
{
    /// <summary>
    /// Interaction logic for Pearl.xaml
    /// </summary>
    public partial class Pearl : UserControl
    {
        /// <summary>
        /// Pixel size of one grid cell. PlaceAt and GetCellPoint must use the same value for a cell
        /// to survive the round trip.
        /// </summary>
        const int cellWidth = 60;
        const int mazeWidth = 15;
        const int mazeHeight = 10;

        private int animationMs = 300; // this is the animation speed

        private int squidX = 2;
        private int squidY = 2;

        public Pearl()
        {
            InitializeComponent();
        }
        
        public Point GetCellPoint()
        {
            double left, top;

            left = (double)this.GetValue(Canvas.LeftProperty);
            top = (double)this.GetValue(Canvas.TopProperty);

            int x, y;
            // The cast happens before the division, so this is integer division. Left 195 gives
            // cell 3, and the 15 px inset never pushes the result into the next cell.
            x = (int)left / cellWidth;
            y = (int)top / cellWidth;

            return new Point(x, y);
        }

        public Rect GetRect(Canvas canvas)
        {
            return this.TransformToVisual(canvas)
                       .TransformBounds(new Rect(0,
                                                 0,
                                                 this.ActualWidth,
                                                 this.ActualHeight));
        }

        public void PlaceAt(Point cellPoint)
        {
            this.Visibility = Visibility.Visible;

            // From equals To with zero duration, so the storyboard only holds the position: cell
            // (3, 1) gives left 195 and top 75. As an animated value it overrides any local
            // Canvas.Left or Top set afterwards.
            var animationX = new DoubleAnimation()
            {
                From = cellPoint.X * cellWidth + 15,
                To = cellPoint.X * cellWidth + 15,
                Duration = TimeSpan.FromMilliseconds(0)
            };

            var animationY = new DoubleAnimation()
            {
                From = cellPoint.Y * cellWidth + 15,
                To = cellPoint.Y * cellWidth + 15,
                Duration = TimeSpan.FromMilliseconds(0)
            };

            Storyboard.SetTarget(animationX, this);
            Storyboard.SetTargetProperty(animationX, new PropertyPath("(Canvas.Left)"));

            Storyboard.SetTarget(animationY, this);
            Storyboard.SetTargetProperty(animationY, new PropertyPath("(Canvas.Top)"));

            var sb = new Storyboard()
            {
                Children = {  animationX, animationY }
            };
            sb.Begin();
        }
    }
}
