/*
 * Moves a starfish between cells of a 60-pixel grid on a canvas and reports where it is. Throw
 * shows the control and runs a storyboard on its Canvas.Left and Canvas.Top. IsMoving stays true
 * until that storyboard completes, and then the optional callback runs. GetCellPoint turns the
 * current canvas position back into cell coordinates.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace SnailQuest.Controls
{
    /// <summary>
    /// Interaction logic for Starfish.xaml
    /// </summary>
    public partial class Starfish : UserControl
    {
        public delegate void AnimationCompleted();

        const int cellWidth = 60;

        /// <summary>
        /// Set true when Throw starts and cleared in the storyboard's Completed handler; it is read
        /// through IsMoving.
        /// </summary>
        private bool _isMoving;

        public Starfish()
        {
            InitializeComponent();
        }

        public Point GetCellPoint()
        {
            double left, top;

            left = (double)this.GetValue(Canvas.LeftProperty);
            top = (double)this.GetValue(Canvas.TopProperty);

            int x, y;
            // The cast applies to left before the division, so this is integer division: left 135
            // gives 135 / 60 = 2, the cell Throw places at 2 * 60 + 15.
            x = (int)left / cellWidth;
            y = (int)top / cellWidth;

            return new Point(x, y);
        }

        public Rect GetRect(Canvas canvas)
        {
            // Gives the control's bounds in the canvas's coordinates, including transforms, so
            // they can be compared with other rectangles on the same canvas.
            return this.TransformToVisual(canvas)
                       .TransformBounds(new Rect(0,
                                                 0,
                                                 this.ActualWidth,
                                                 this.ActualHeight));
        }

        // Moves the starfish from one cell to another; fromCell == toCell places it.
        public void Throw(Point fromCell, Point toCell, TimeSpan duration, AnimationCompleted endAnimationCallback)
        {
            this.Visibility = Visibility.Visible;
            _isMoving = true;

            // The 15-pixel offset sets the starfish inside its cell: cell (2,1) gives Left 135 and
            // Top 75.
            var animationX = new DoubleAnimation()
            {
                From = fromCell.X * cellWidth + 15,
                To = toCell.X * cellWidth + 15,
                Duration = duration
            };

            var animationY = new DoubleAnimation()
            {
                From = fromCell.Y * cellWidth + 15,
                To = toCell.Y * cellWidth + 15,
                Duration = duration
            };

            Storyboard.SetTarget(animationX, this);
            Storyboard.SetTargetProperty(animationX, new PropertyPath("(Canvas.Left)"));

            Storyboard.SetTarget(animationY, this);
            Storyboard.SetTargetProperty(animationY, new PropertyPath("(Canvas.Top)"));

            var sb = new Storyboard()
            {
                Children = { animationX, animationY }
            };
            // The flag is cleared before the callback runs, so the callback sees IsMoving as
            // false.
            sb.Completed += (s, e) =>
            {
                _isMoving = false;

                if (endAnimationCallback != null)
                {
                    endAnimationCallback();
                }
            };
            sb.Begin();
        }

        public bool IsMoving
        {
            get { return _isMoving; }
        }
    }
}
