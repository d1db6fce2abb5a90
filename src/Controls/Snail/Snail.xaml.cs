using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SnailQuest.Controls
{
    public partial class Snail : UserControl
    {
        private const int cellWidth = 60; //Exactly how wide is each cell in the maze+1, incorporates the spacing

        private const int mazeWidth = 15; //How many cells across is the maze
        private const int mazeHeight = 10; //How many cells down is the maze

        private int animationMs = 300; //How long are the animations between cells

        private SnailDirection snailDirection; //Which direction are we facing
        private int snailX = 9; //Snail is at maze cell starting at X
        private int snailY = 9; //Snail is at maze cell starting at Y

        private Queue<Point> snailAnimationQueue = new Queue<Point>(); //The x and y deltas to animate for
        private Storyboard sbSnail = new Storyboard(); //Global storyboard used for placing the snail onto the canvas

        private Point originalCellPoint; //Original point spawned, save so that when respawning, we know where to go
        private char[,] mazeValues; //Maze data so the snail knows where it can move
        private bool movementHalted; //Stops snail movement stuff
        private bool isDying; //Life & death is fun for the whole family

        //Constructor
        public Snail()
        {
            InitializeComponent();
            OriginalCellPoint = new Point(-1, -1);
            snailDirection = SnailDirection.Left;

            // Canvas position is cell * cellWidth + 15, so cell 9 gives 9 * 60 + 15 = 555. The 15
            // offset keeps integer division by cellWidth inside the same cell (555 / 60 = 9),
            // which GetCellPoint relies on.
            SetValue(Canvas.LeftProperty, (snailX * cellWidth) + 15d);
            SetValue(Canvas.TopProperty, (snailY * cellWidth) + 15d);

            //Blink
            Storyboard sbBlink = FindResource("sbBlink") as Storyboard;
            // An empty Children collection is the idle signal that TryMoveXY checks. While
            // MovementHalted is set, the finished animations stay in the storyboard, so no new
            // move starts until ResetAnimations clears them.
            sbSnail.Completed += (s, e) =>
            {
                //Do we have any more snail animations to do?
                if (!MovementHalted)
                {
                    // AnimateTopLeft adds to this same storyboard, so the previous step's
                    // animations must be removed first or they would run again.
                    sbSnail.Children.Clear();
                    ProcessNextAnimation(snailAnimationQueue, sbSnail);
                }
            };
            sbBlink.Begin();
        }

        #region Public

        public delegate void AnimationCompleted();

        /// <summary>
        /// Die has a callback for whenever the animation is complete
        /// </summary>
        /// <param name="endAnimationCallback">The callback to completion</param>
        public void Die(AnimationCompleted endAnimationCallback)
        {
            rotateEyeBrow1.Angle = -15d; //:(
            rotateEyeBrow2.Angle = 15d;
            pthTeeth.Visibility = pthMouth.Visibility = Visibility.Hidden;
            pthMouth2.Visibility = Visibility.Visible;

            Storyboard dieStoryBoard = FindResource("sbDie") as Storyboard;
            // Declared before assignment so the lambda can unsubscribe itself. The storyboard
            // comes from resources and is begun again on every death, so a handler left attached
            // would fire old callbacks.
            EventHandler dieCompleted = null;
            dieCompleted = (s, e) =>
            {
                dieStoryBoard.Completed -= dieCompleted;
                if (endAnimationCallback != null) endAnimationCallback();
            };
            dieStoryBoard.Completed += dieCompleted;
            IsDying = true;
            dieStoryBoard.Begin();
        }

        /// <summary>
        /// Used when the snail reborns so that he returns to his original cell
        /// </summary>
        /// <param name="endAnimationCallback">The callback to completion</param>
        public void Born(AnimationCompleted endAnimationCallback)
        {
            Born(OriginalCellPoint, endAnimationCallback);
        }

        /// <summary>
        /// Used when the snail reborns so that he returns to the 
        /// given cell
        /// </summary>
        /// <param name="cellPoint">The cell to return to</param>
        /// <param name="endAnimationCallback">The callback to completion</param>
        public void Born(Point cellPoint, AnimationCompleted endAnimationCallback)
        {
            //First time here?  Save this as our originalCellPoint
            if (OriginalCellPoint.Equals(new Point(-1, -1))) OriginalCellPoint = cellPoint;

            //Return back to origin point
            Point newPoint = new Point((15 + (cellPoint.X * cellWidth)), (15 + (cellPoint.Y * cellWidth)));

            // From and To are equal, so this snaps the snail into place rather than moving it. An
            // animated value overrides a value set with SetValue, so position changes go through
            // animations.
            DoubleAnimation daLeft = new DoubleAnimation()
            {
                From = newPoint.X,
                To = newPoint.X,
                Duration = TimeSpan.FromMilliseconds(50)
            };

            DoubleAnimation daTop = new DoubleAnimation
            {
                From = newPoint.Y,
                To = newPoint.Y,
                Duration = TimeSpan.FromMilliseconds(50)
            };

            Storyboard.SetTarget(daLeft, this);
            Storyboard.SetTargetProperty(daLeft, new PropertyPath(Canvas.LeftProperty));

            Storyboard.SetTarget(daTop, this);
            Storyboard.SetTargetProperty(daTop, new PropertyPath(Canvas.TopProperty));

            Storyboard tempSb = new Storyboard
            {
                Children = 
                {
                    daLeft, daTop
                }
            };

            tempSb.Begin();

            //Born to be alive!
            rotateEyeBrow1.Angle = -5;
            rotateEyeBrow2.Angle = 5;
            pthTeeth.Visibility = pthMouth.Visibility = Visibility.Visible;
            pthMouth2.Visibility = Visibility.Hidden;

            Storyboard bornStoryBoard = FindResource("sbBorn") as Storyboard;
            EventHandler bornCompleted = null;
            bornCompleted = (s, e) =>
            {
                bornStoryBoard.Completed -= bornCompleted;
                if (endAnimationCallback != null) endAnimationCallback();
            };
            bornStoryBoard.Completed += bornCompleted;

            bornStoryBoard.Begin();
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Animation queue manager
        /// </summary>
        /// <param name="queue">Pending cell deltas</param>
        /// <param name="sb">Storyboard to animate with</param>
        private void ProcessNextAnimation(Queue<Point> queue, Storyboard sb)
        {
            if (queue.Count > 0)
            {
                Point snailAnimationPoint = queue.Dequeue();
                AnimateTopLeft(snailAnimationPoint, this, sb);
            }
        }

        /// <summary>
        /// The animation itself
        /// </summary>
        /// <param name="deltaPoint">Cell delta to move by</param>
        /// <param name="animal">Element to move</param>
        /// <param name="sb">Storyboard to animate with</param>
        private void AnimateTopLeft(Point deltaPoint, FrameworkElement animal, Storyboard sb)
        {
            // Y is checked after X, so a diagonal delta leaves the snail facing up or down.
            if (deltaPoint.X > 0) SnailDirection = SnailDirection.Right;
            else if (deltaPoint.X < 0) SnailDirection = SnailDirection.Left;
            if (deltaPoint.Y > 0) SnailDirection = SnailDirection.Down;
            else if (deltaPoint.Y < 0) SnailDirection = SnailDirection.Up;

            double animalTop = (double)animal.GetValue(Canvas.TopProperty);
            double animalLeft = (double)animal.GetValue(Canvas.LeftProperty);
            double newLeft = animalLeft + (deltaPoint.X * cellWidth);
            double newTop = animalTop + (deltaPoint.Y * cellWidth);
            // The cast applies to newLeft before the division, which truncates toward zero.
            int snail_x = (int)newLeft / cellWidth;
            int snail_y = (int)newTop / cellWidth;

            int animationTime = animationMs;
            bool reset = false;

            // 900 and 600 are mazeWidth * cellWidth and mazeHeight * cellWidth. This bounds check
            // runs before the maze lookup below.
            if ((newLeft < 0 || newLeft > 900) || (newTop < 0 || newTop > 600))
            {
                // A blocked move still plays a short 100 ms animation in place, so Completed fires
                // and the queue keeps draining.
                newLeft = animalLeft;
                newTop = animalTop;
                animationTime = 100;
                reset = true;
            }
            else if (MazeValues[snail_x, snail_y] == '1')
            {
                newLeft = animalLeft;
                newTop = animalTop;
                animationTime = 100;
                reset = true;
            }

            DoubleAnimation daLeft = new DoubleAnimation()
            {
                From = animalLeft,
                To = newLeft,
                Duration = TimeSpan.FromMilliseconds(animationTime)
            };

            DoubleAnimation daTop = new DoubleAnimation
            {
                From = animalTop,
                To = newTop,
                Duration = TimeSpan.FromMilliseconds(animationTime)
            };

            Storyboard.SetTarget(daLeft, animal);
            Storyboard.SetTargetProperty(daLeft, new PropertyPath(Canvas.LeftProperty));

            Storyboard.SetTarget(daTop, animal);
            Storyboard.SetTargetProperty(daTop, new PropertyPath(Canvas.TopProperty));

            sb.Children.Add(daLeft);
            sb.Children.Add(daTop);

            sb.Begin();
        }

        #endregion Private

        #region Public Methods - Animation

        /// <summary>
        /// Empty pending animation queue
        /// </summary>
        public void ClearAnimationQueue()
        {
            snailAnimationQueue.Clear();
        }

        /// <summary>
        /// We are adding this to the queue for processing
        /// </summary>
        /// <param name="point">Cell delta to move by</param>
        public void TryMoveXY(Point point)
        {
            // At most two moves are buffered; further input is dropped until one is dequeued.
            if (snailAnimationQueue.Count < 2)
            {
                snailAnimationQueue.Enqueue(point);
                // The first move starts only when nothing is animating. Otherwise the Completed
                // handler picks it up.
                if (snailAnimationQueue.Count == 1 && sbSnail.Children.Count == 0)
                {
                    ProcessNextAnimation(snailAnimationQueue, sbSnail);
                }
            }
        }

        /// <summary>
        /// Empty the animation storyboard
        /// </summary>
        public void ResetAnimations()
        {
            sbSnail.Children.Clear();
        }

        /// <summary>
        /// Since the maze is an array of cells, we derive it from the Left/Top property of the Snail
        /// </summary>
        /// <returns>Maze array point (x,y)</returns>
        public Point GetCellPoint()
        {
            // Canvas.Left and Canvas.Top return the animated value while an animation holds it.
            double animalLeft = (double)GetValue(Canvas.LeftProperty);
            double animalTop = (double)GetValue(Canvas.TopProperty);
            int snail_x = (int)animalLeft / cellWidth;
            int snail_y = (int)animalTop / cellWidth;
            return new Point(snail_x, snail_y);
        }

        public Rect GetRect(Canvas canvas)
        {
            GeneralTransform gt = TransformToVisual(canvas);
            // The rect spans from -25% to +50% of the control's size, so a width of 40 gives x
            // from -10 to 20, before it is transformed into canvas coordinates.
            return gt.TransformBounds(
                            new Rect(
                                  -ActualWidth * 0.25,
                                  -ActualHeight * 0.25,
                                  ActualWidth * 0.75,
                                  ActualHeight * 0.75)
                 );
        }

        #endregion Public Methods - Animation

        #region Public Properties

        public Point OriginalCellPoint
        {
            get { return originalCellPoint; }
            set { originalCellPoint = value; }
        }

        public char[,] MazeValues
        {
            get { return mazeValues; }
            set { mazeValues = value; }
        }

        public bool MovementHalted
        {
            get { return movementHalted; }
            set { movementHalted = value; }
        }

        public bool IsDying
        {
            get { return isDying; }
            set { isDying = value; }
        }

        public SnailDirection SnailDirection
        {
            get { return snailDirection; }
            set
            {
                snailDirection = value;

                switch (SnailDirection)
                {
                    case SnailDirection.Left:
                        // A negative ScaleX mirrors the snail to face left. Up and down reuse the
                        // right-facing scale and rotate by ±90 degrees.
                        scaleTransform.ScaleX = -2;
                        rotateTransform.Angle = 0;
                        break;
                    case SnailDirection.Right:
                        scaleTransform.ScaleX = 2;
                        rotateTransform.Angle = 0;
                        break;
                    case SnailDirection.Up:
                        scaleTransform.ScaleX = 2;
                        rotateTransform.Angle = -90;
                        break;
                    case SnailDirection.Down:
                        scaleTransform.ScaleX = 2;
                        rotateTransform.Angle = 90;
                        break;
                }
            }
        }

        #endregion Public Properties
    }
}
