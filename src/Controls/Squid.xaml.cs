/*
 * Drives a squid on a maze grid of 60 px cells, where MazeValues marks walls with '1' and is
 * indexed [x, y]. ChaseSnail runs a breadth-first path search from the squid's cell to the snail's
 * and turns the route into unit steps in squidAnimationQueue. Each TryProcessNextAnimation call
 * plays at most one step through the shared sbSquid storyboard, whose Completed handler empties it
 * so the next step can start. A DispatcherTimer flips the feet shape every 500 ms, and Die and
 * Born play the sbDie and sbBorn resources before invoking an optional callback. MazeValues must
 * be set before any chase or step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;

namespace SnailQuest.Controls
{
    /// <summary>
    /// Interaction logic for Squid.xaml
    /// </summary>
    public partial class Squid : UserControl
    {
        /// <summary>
        /// Callback run once when a Die or Born storyboard completes; callers may pass null.
        /// </summary>
        public delegate void AnimationCompleted();

        /// <summary>
        /// Pixel size of one cell. Positions are cell * 60 + 15 and are turned back into cells by
        /// integer division.
        /// </summary>
        const int cellWidth = 60;
        const int mazeWidth = 15;
        const int mazeHeight = 10;

        /// <summary>
        /// Ticks on the UI thread, so timer_Tick can change pthBottom directly.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Alternates between 1 and -1 on each tick to choose the feet shape.
        /// </summary>
        private int feetState = 1;
        /// <summary>
        /// Duration of one normal step in milliseconds; blocked steps use 100 ms instead.
        /// </summary>
        private int animationMs = 300; // this is the animation speed

        /// <summary>
        /// Squid cell. The value (2, 2) sets the starting position in the constructor, and the
        /// sbSquid Completed handler refreshes it after each step.
        /// </summary>
        private int squidX = 2;
        private int squidY = 2;

        /// <summary>
        /// Pending steps stored as cell deltas, for example (1, 0) for one cell to the right.
        /// </summary>
        private Queue<Point> squidAnimationQueue = new Queue<Point>();
        /// <summary>
        /// Shared by every step. An empty Children collection means no step is playing, which
        /// TryProcessNextAnimation checks before starting one.
        /// </summary>
        private Storyboard sbSquid = new Storyboard();

        public Brush Color
        {
            get
            {
                return (Brush)GetValue(ColorProperty);
            }
            set
            {
                SetValue(ColorProperty, value);
            }
        }

        /// <summary>
        /// Maze grid indexed [x, y]: GetLength(0) is the width, GetLength(1) the height, and '1'
        /// marks a wall.
        /// </summary>
        private char[,] _mazeValues;

        /// <summary>
        /// When true, a finished step leaves its animations in sbSquid, so no further step starts
        /// until ResetAnimations clears them.
        /// </summary>
        private bool  _movementHalted;

        /// <summary>
        /// Registered with ColorChanged, so each new brush is pushed into the squid's body shapes.
        /// </summary>
        private static DependencyProperty ColorProperty = DependencyProperty.Register("Color", 
            typeof(Brush), typeof(Squid),
            new PropertyMetadata(ColorChanged));

        private bool _isDying;

        private List<MovementType> lastSquidMovements = new List<MovementType>();

        /// <summary>
        /// (-1, -1) means no birth cell has been recorded yet.
        /// </summary>
        private Point _originalCellPoint;


        public static void ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Squid s = (Squid)d;
            // The head and the lower body get the same brush.
            s.ellTop.Fill = s.pthBottom.Fill = (Brush)e.NewValue;
        }

        /// <summary>
        /// Both lists are rebuilt by each DoSearch call. The agenda is a first-in, first-out list
        /// of partial paths, which makes the search breadth-first.
        /// </summary>
        private List<List<Point>> pathsSolutionsFound = new List<List<Point>>();
        private List<List<Point>> pathsAgenda = new List<List<Point>>();
        

        public Squid()
        {
            InitializeComponent();

            // Sentinel value, so the first Born(cellPoint, ...) call records the respawn cell.
            OriginalCellPoint = new Point(-1, -1);

            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += timer_Tick;
            timer.Start();

            // Runs when a step finishes. Unless movement is halted, it recomputes the cell from
            // the pixel position and empties sbSquid, which is what lets TryProcessNextAnimation
            // start the next step.
            sbSquid.Completed += (s, e) =>
            {
                if (!this.MovementHalted)
                {
                    double squidLeft;
                    double squidTop;

                    squidLeft = (double)this.GetValue(Canvas.LeftProperty);
                    squidTop = (double)this.GetValue(Canvas.TopProperty);

                    squidX = (int)squidLeft / cellWidth;
                    squidY = (int)squidTop / cellWidth;

                    this.sbSquid.Children.Clear();
                }
            };

            // Starts at cell (2, 2), which is 135, 135 px.
            this.SetValue(Canvas.LeftProperty, squidX * cellWidth + 15d);
            this.SetValue(Canvas.TopProperty, squidY * cellWidth + 15d);
        }

        // Moves the feet of the squid up and down every 500 ms
        void timer_Tick(object sender, EventArgs e)
        {
            // -1 selects the shorter curve ending at x 50 and any other value the longer one
            // ending at x 70, so the bottom edge alternates on each tick.
            if (feetState == -1)
            {
                pthBottom.Data = Geometry.Parse(@"
                M0,0 
                C00,0 05,20 10,10 
                C10,10 15,0 20,10 
                C20,10 25,20 30,10 
                C30,10 35,0 40,10 
                C40,10 45,20 50,0");
            }
            else
            {
                pthBottom.Data = Geometry.Parse(@"
                M0,0 
                C00,00 05,20 10,10 
                C10,10 15,00 20,10 
                C20,10 25,20 30,10 
                C30,10 35,00 40,10 
                C40,10 45,20 50,10
                C50,10 55,00 60,10
                C60,10 65,20 70,0");
            }

            feetState *= -1;
        }
        

        public void Die(AnimationCompleted endAnimationCallback)
        {
            // sbDie is a resource reused across calls, so the handler unsubscribes itself on
            // completion. Without that, every later Die would also rerun older callbacks.
            Storyboard sb = (Storyboard)this.FindResource("sbDie");

            EventHandler dieCompleted = null;
            dieCompleted = (s, e) =>
            {
                sb.Completed -= dieCompleted;
                lastSquidMovements.Clear();

                if (endAnimationCallback != null)
                {
                    endAnimationCallback();
                }
            };
            sb.Completed += dieCompleted;

            // Set before the animation starts; only ResetAnimations clears it.
            this.IsDying = true;

            sb.Begin();
        }


        // Places the squid at its original cell and plays the birth animation.
        public void Born(AnimationCompleted endAnimationCallback)
        {
            // Uses the recorded birth cell. If none has been recorded it passes (-1, -1), which
            // places the squid at -45, -45 and leaves the sentinel unchanged.
            Born(OriginalCellPoint, endAnimationCallback);
        }

        public void Born(Point cellPoint, AnimationCompleted endAnimationCallback)
        {
            // Set OriginalCellPoint for when the Squid restarts
            if (OriginalCellPoint.Equals(new Point(-1,-1)))
            {
                OriginalCellPoint = cellPoint;
            }

            // Drops steps planned before the respawn so they do not play from the new cell.
            squidAnimationQueue.Clear();

            // Cell (4, 3) gives 255, 195 px.
            Point absoluteCoordsPoint = new Point(15 + cellPoint.X * cellWidth, 15 + cellPoint.Y * cellWidth);

            // A 50 ms From-equals-To animation pins the position, and it holds until a later
            // storyboard animates the same properties.
            var animationX = new DoubleAnimation()
            {
                From = absoluteCoordsPoint.X,
                To = absoluteCoordsPoint.X,
                Duration = TimeSpan.FromMilliseconds(50)
            };

            var animationY = new DoubleAnimation()
            {
                From = absoluteCoordsPoint.Y,
                To = absoluteCoordsPoint.Y,
                Duration = TimeSpan.FromMilliseconds(50)
            };

            Storyboard.SetTarget(animationX, this);
            Storyboard.SetTargetProperty(animationX, new PropertyPath("(Canvas.Left)"));

            Storyboard.SetTarget(animationY, this);
            Storyboard.SetTargetProperty(animationY, new PropertyPath("(Canvas.Top)"));

            var sb = new Storyboard()
            {
                Children = { animationX, animationY }
            };
            sb.Begin();

            Storyboard sbBorn = (Storyboard)this.FindResource("sbBorn");
            EventHandler bornCompleted = null;
            bornCompleted = (s, e) =>
            {
                sbBorn.Completed -= bornCompleted;
                if (endAnimationCallback != null)
                {
                    endAnimationCallback();
                }
            };
            // Uses the same self-removing handler as Die, so the reused sbBorn resource does not
            // pile up callbacks.
            sbBorn.Completed += bornCompleted;

            sbBorn.Begin();
        }

        /// <summary>
        /// Meant to be called repeatedly. It starts a step only when one is queued and none is
        /// playing.
        /// </summary>
        public void TryProcessNextAnimation()
        {
            if (squidAnimationQueue.Count > 0 &&
                sbSquid.Children.Count == 0)
            {
                ProcessNextAnimation(squidAnimationQueue, this, this.sbSquid);
            }
        }

        private void ProcessNextAnimation(Queue<Point> queue, FrameworkElement animal, Storyboard sb)
        {
            if (queue.Count > 0) 
            {
                Point deltaPoint = queue.Dequeue();
                AnimateTopLeft(deltaPoint, animal, sb);
            }
        }

        private void AnimateTopLeft(Point deltaPoint, FrameworkElement animal, Storyboard sb)
        {
            double currLeft;
            double currTop;

            currLeft = (double)animal.GetValue(Canvas.LeftProperty);
            currTop = (double)animal.GetValue(Canvas.TopProperty);

            // Moves one cell per unit of delta: left 135 with delta (1, 0) gives 195, which is
            // cell 3.
            double newLeft = currLeft + deltaPoint.X * cellWidth;
            double newTop = currTop + deltaPoint.Y * cellWidth;

            int px = (int)newLeft / cellWidth;
            int py = (int)newTop / cellWidth;

            int ms = animationMs;
            bool goingOutOfBounds = false;

            // A target outside the 900 by 600 px area (15 by 10 cells), or on a wall, becomes a
            // 100 ms animation in place. Completed still fires, so the queue keeps draining.
            if (newLeft < 0 || newLeft > 900 || newTop < 0 || newTop > 600)
            {
                newLeft = currLeft;
                newTop = currTop;
                ms = 100;
                goingOutOfBounds = true;
            }
            else if (_mazeValues[px, py] == '1')
            {
                newLeft = currLeft;
                newTop = currTop;
                ms = 100;
                goingOutOfBounds = true;
            }


            var animX = new DoubleAnimation()
            {
                From = currLeft,
                To = newLeft,
                Duration = TimeSpan.FromMilliseconds(ms)
            };

            var animY = new DoubleAnimation()
            {
                From = currTop,
                To = newTop,
                Duration = TimeSpan.FromMilliseconds(ms)
            };

            // Each pupil margin is 0, 2 or 4 per axis, with the opposite side set to 4 minus that
            // to keep the total fixed. Moving right gives left margin 4 and right margin 0, and a
            // blocked move leaves the pupils centred at 2.
            int pupilsX = 2;
            int pupilsY = 2;

            if (newLeft > currLeft) pupilsX = 4;
            if (newLeft < currLeft) pupilsX = 0;
            if (newTop > currTop) pupilsY = 4;
            if (newTop < currTop) pupilsY = 0;


            leftPupil.Margin = rightPupil.Margin =
                new Thickness(pupilsX, pupilsY, 4 - pupilsX, 4 - pupilsY);


            Storyboard.SetTarget(animX, animal);
            Storyboard.SetTargetProperty(animX, new PropertyPath("(Canvas.Left)"));

            Storyboard.SetTarget(animY, animal);
            Storyboard.SetTargetProperty(animY, new PropertyPath("(Canvas.Top)"));

            sb.Children.Add(animX);
            sb.Children.Add(animY);

            // TryProcessNextAnimation guarantees sbSquid was empty, so it holds only these two
            // animations.
            sb.Begin();
        }


        public void ChaseSnail(Point snailPoint)
        {
            // Divides before truncating, unlike GetCellPoint; for non-negative positions both give
            // the same cell.
            int squidLeft = (int)((double)this.GetValue(Canvas.LeftProperty) / cellWidth);
            int squidTop = (int)((double)this.GetValue(Canvas.TopProperty) / cellWidth);

            Point squidPoint = new Point(squidLeft, squidTop);


                // Plans only when no steps are pending, so a route in progress finishes before a
                // new search runs.
                if (squidAnimationQueue.Count() == 0)
                {
                    // A null result (no route) enqueues nothing, and so does an empty list, which
                    // means the squid is already on the snail's cell.
                    List<MovementType> squidMovements = DoSearch(squidPoint, snailPoint);
                    if (squidMovements != null)
                    {
                        int px, py;

                        foreach (MovementType mt in squidMovements)
                        {
                            px = py = 0;
                            switch (mt)
                            {
                                case MovementType.Right: px++; break;
                                case MovementType.Left: px--; break;
                                case MovementType.Bottom: py++; break;
                                case MovementType.Top: py--; break;
                            }

                            squidAnimationQueue.Enqueue(new Point(px, py));
                        }
                    }
                }

            // Cleared whether or not a route was planned.
            this.MovementHalted = false;
        }


        /// <summary>
        /// Reads MazeValues. Returns the moves of a shortest route, or null when none exists.
        /// </summary>
        public List<MovementType> DoSearch(Point squidPoint, Point snailPoint)
        {
            pathsSolutionsFound = new List<List<Point>>();
            pathsAgenda = new List<List<Point>>();

            List<Point> newStartPath = new List<Point>();
            newStartPath.Add(squidPoint);

            pathsAgenda.Add(newStartPath);

            // Each pass expands the oldest path. Because agenda paths grow one cell per round, the
            // first path reaching the snail has the fewest steps.
            while (pathsAgenda.Count() > 0)
            {
                List<Point> selectedPath = pathsAgenda[0];
                pathsAgenda.RemoveAt(0);

                if (selectedPath.Count(x => x.Equals(snailPoint)) > 0)
                {
                    pathsSolutionsFound.Add(selectedPath);
                    break;
                    // the first successful path found is the shortest,
                    // so no reason to go through all of them
                }

                Point lastPoint = selectedPath.Last();
                List<Point> successors = GetSuccessorsForPoint(lastPoint);

                foreach (Point successorPoint in successors)
                {
                    // Rejecting points already on the same path prevents cycles, though one cell
                    // may still appear on several agenda paths.
                    bool isSuccessorPointAlreadyOnPath =
                        selectedPath.Contains(successorPoint);
                    bool isSuccessorPointAlreadyOnPathSolutionsFound =
                        pathsSolutionsFound.Count(x => x.Contains(successorPoint)) > 0;

                    if (!isSuccessorPointAlreadyOnPath &&
                        !isSuccessorPointAlreadyOnPathSolutionsFound)
                    {
                        List<Point> p = new List<Point>();
                        foreach (Point pp in selectedPath) p.Add(pp);
                        p.Add(successorPoint);
                        this.pathsAgenda.Add(p);
                    }
                }
            }

            // Converts consecutive points into moves: (2, 2), (3, 2), (3, 3) gives Right then
            // Bottom, since Y grows downward.
            if(pathsSolutionsFound.Count() > 0)
            {
                List<Point> pathToReturn = pathsSolutionsFound[0];

                List<MovementType> movements = new List<MovementType>();
                Point lastPoint = pathToReturn[0];
                for (int i = 1; i < pathToReturn.Count(); i++)
                {
                    MovementType movementType = MovementType.None;

                    if (pathToReturn[i].X > lastPoint.X) movementType = MovementType.Right;
                    if (pathToReturn[i].X < lastPoint.X) movementType = MovementType.Left;
                    if (pathToReturn[i].Y > lastPoint.Y) movementType = MovementType.Bottom;
                    if (pathToReturn[i].Y < lastPoint.Y) movementType = MovementType.Top;

                    movements.Add(movementType);

                    lastPoint = pathToReturn[i];
                }

                return movements;
            }

            // Returned when the agenda empties without reaching the snail.
            return null;
        }


        /// <summary>
        /// Collects open neighbours in the order Left, Right, Top, Bottom. Since DoSearch expands
        /// them in that order, it decides which of several equally short routes is returned.
        /// </summary>
        private List<Point> GetSuccessorsForPoint(Point currentPoint)
        {
            List<MovementType> movements = new List<MovementType>();
            List<Point> successors = new List<Point>();

            // checks legal movements
            if (currentPoint.X > 0)
                if (_mazeValues[(int)currentPoint.X - 1, (int)currentPoint.Y] != '1')
                    movements.Add(MovementType.Left);

            // GetLength(0) bounds X and GetLength(1) bounds Y, so cells on the edges never index
            // outside the grid.
            if (currentPoint.X < _mazeValues.GetLength(0)
                -1)
                if (_mazeValues[(int)currentPoint.X + 1, (int)currentPoint.Y] != '1')
                    movements.Add(MovementType.Right);

            if (currentPoint.Y > 0)
                if (_mazeValues[(int)currentPoint.X, (int)currentPoint.Y - 1] != '1')
                    movements.Add(MovementType.Top);

            if (currentPoint.Y < _mazeValues.GetLength(1) - 1)
                if (_mazeValues[(int)currentPoint.X, (int)currentPoint.Y + 1] != '1')
                    movements.Add(MovementType.Bottom);


            foreach (MovementType m in movements)
            {
                switch (m)
                {
                    case MovementType.Top:
                        successors.Add(new Point(currentPoint.X, currentPoint.Y - 1));
                        break;
                    case MovementType.Bottom:
                        successors.Add(new Point(currentPoint.X, currentPoint.Y + 1));
                        break;
                    case MovementType.Left:
                        successors.Add(new Point(currentPoint.X - 1, currentPoint.Y));
                        break;
                    case MovementType.Right:
                        successors.Add(new Point(currentPoint.X + 1, currentPoint.Y));
                        break;
                }
            }

            return successors;
        }


        public enum MovementType { None, Top, Left, Bottom, Right}

        /// <summary>
        /// Clears the dying flag and any animations left by a halt, so TryProcessNextAnimation can
        /// start steps again.
        /// </summary>
        public void ResetAnimations()
        {
            this.IsDying = false;
            this.sbSquid.Children.Clear();
        }

        /// <summary>
        /// A step already in sbSquid still finishes.
        /// </summary>
        public void ClearAnimationQueue()
        {
            this.squidAnimationQueue.Clear();
        }

        public Point GetCellPoint()
        {
            double left, top;

            left = (double)this.GetValue(Canvas.LeftProperty);
            top = (double)this.GetValue(Canvas.TopProperty);

            int x, y;
            // Integer division of the pixel position: 195 becomes cell 3.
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


        public char[,] MazeValues
        {
            get { return _mazeValues; }
            set { _mazeValues = value; }
        }

        /// <summary>
        /// Read by the sbSquid Completed handler; ChaseSnail sets it back to false.
        /// </summary>
        public bool MovementHalted
        {
            get { return _movementHalted; }
            set { _movementHalted = value; }
        }

        public bool IsDying
        {
            get { return _isDying; }
            set { _isDying = value; }
        }

        public Point OriginalCellPoint
        {
            get { return _originalCellPoint; }
            set { _originalCellPoint = value; }
        }
    }
}
