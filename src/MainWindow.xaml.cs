/*
 * Runs a grid-based maze game in a WPF window. A level text file is read into a character grid,
 * wall controls and a canvas of starfish and pearls. Squids and a snail move over that canvas. Two
 * 300 ms Rx timers drive the game: one steers the squids toward the snail's cell, the other runs
 * collision tests. Those tests add score, collect items, take lives and, when every pearl is
 * collected, advance the level. Keyboard input moves the snail or throws a collected starfish. The
 * movementHalted flag gates both squid movement and snail input: it is set when a life is lost or
 * a level ends, and cleared when the start jingle or a 3 s delay finishes. Music comes from
 * MidiHelper tracks loaded by key, and short effects come from the irrKlang engine.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SnailQuest.Controls;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using IrrKlang;

namespace SnailQuest
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Fields

        // .:: Constants ::.
        private const int mazeWidth = 15;
        /// <summary>
        /// cellWidth is both the pixel size of each grid row and column and the divisor that turns
        /// canvas pixels into cell coordinates, so the 15 by 10 maze spans 900 by 600 pixels.
        /// </summary>
        private const int mazeHeight = 10;
        private const int cellWidth = 60;

        // .:: Animations ::.
        private int animationMs = 300;

        // .:: Structures ::.
        private List<Glass> glassList = new List<Glass>();
        /// <summary>
        /// Indexed [x, y], that is [column, row]. It holds the level file's characters: '1' is a
        /// wall, '*' a starfish, 'o' a pearl, 'S' the snail start and 'A' to 'D' the squid starts.
        /// A cell becomes ' ' once its item is picked up or when a maze is reset.
        /// </summary>
        private char[,] mazeValues = new char[mazeWidth, mazeHeight];
        /// <summary>
        /// Parallel to mazeValues, holding the wall control for each '1' cell and null elsewhere;
        /// LoadMaze uses it to hand each wall its four neighbouring characters.
        /// </summary>
        private Glass[,] mazeGlasses = new Glass[mazeWidth, mazeHeight];

        // .:: Characters ::.
        private List<Squid> squids = new List<Squid>();
        private List<Starfish> starfishes = new List<Starfish>();
        private List<Pearl> pearls = new List<Pearl>();
        
        /// <summary>
        /// The collected starfish and pearls are kept as stacks, so the last starfish picked up is
        /// the first one thrown; the stack counts feed the "xN" labels.
        /// </summary>
        private Stack<Starfish> collectedStarfishes = new Stack<Starfish>();
        private Stack<Pearl> collectedPearls = new Stack<Pearl>();
        
        /// <summary>
        /// Starts true, so nothing moves until Space is pressed on the splash screen and the start
        /// jingle finishes.
        /// </summary>
        private bool movementHalted = true;

        private Snail snail = null;

        private MidiHelper midiHelper = null;
        private ISoundEngine irrKlangEngine;
        private ISound currentlyPlayingSound;

        private int score = 0;
        /// <summary>
        /// Starts at 0 because the constructor adds the three starting lives through AddLive, which
        /// also sets the label.
        /// </summary>
        private int lives = 0;
        private int level = 1;

        #endregion

        // .:: Constructor ::.
        public MainWindow()
        {
            // Must run first, because cnvMain, grdMaze and the text blocks used below are created
            // by it.
            InitializeComponent();

            // Create 3 initial lives.
            AddLive();
            AddLive();
            AddLive();

            // Create irrKlang engine.
            irrKlangEngine = new ISoundEngine();

            // Create snail.
            snail = new Snail() { MazeValues = this.mazeValues };

            // Create squids.
            squids.Add(new Squid() { Color = new SolidColorBrush(Colors.Red), MazeValues = this.mazeValues });
            // The list order matters: LoadMaze maps the maze letters 'A' to 'D' onto squids[0] to
            // squids[3], so red is A, orange B, white C and blue D.
            squids.Add(new Squid() { Color = new SolidColorBrush(Colors.Orange), MazeValues = this.mazeValues });
            squids.Add(new Squid() { Color = new SolidColorBrush(Colors.White), MazeValues = this.mazeValues });
            squids.Add(new Squid() { Color = new SolidColorBrush(Colors.Blue), MazeValues = this.mazeValues });
            foreach (Squid s in squids)
            {
                cnvMain.Children.Add(s);
            }
            // Add snail on top of squids to ensure snail has higher z-index and glides above squids.
            cnvMain.Children.Add(snail);

            // Fill the maze grid, this is the initial empty grid so we can load a maze later into it.
            CreateMazeGrid();

            // Load the initial maze (level 1).
            LoadMaze(1);

            // Reset positions of snail and squids using animations.
            ResetPositions();

            // Start squids moving after the snail. Every 'animationMs' milliseconds, tell the squids to move as well.
            Observable.Interval(TimeSpan.FromMilliseconds(animationMs)).ObserveOnDispatcher().Subscribe(e =>
            {
                // While halted (splash screen, a lost life, a level change), ticks still arrive
                // but the squids are neither retargeted nor advanced.
                if (!movementHalted)
                {
                    // Point = Starting location (cell, not pixel), Vector = Final move location (cell, not pixel)
                    int snailX = (int)((double)snail.GetValue(Canvas.LeftProperty) / cellWidth);
                    int snailY = (int)((double)snail.GetValue(Canvas.TopProperty) / cellWidth);
                    foreach (Squid s in squids)
                    {
                        // Dying squids are skipped so their death and respawn animations are not
                        // given new chase targets.
                        if (!s.IsDying) 
                        {
                            s.ChaseSnail(new Point(snailX, snailY));
                            s.TryProcessNextAnimation();
                        }
                    }
                }
            });
            
            // Test collisions between snail, squids and starfish.
            Observable.Interval(TimeSpan.FromMilliseconds(animationMs)).ObserveOnDispatcher().Subscribe(e =>
            {
                // This timer is not gated by movementHalted, so pickups and hits are tested every
                // 300 ms even while play is paused.
                TestCollisions();
            });

            // Music!
            midiHelper = new MidiHelper();
            // Each track is stored under a key, and Play and StopAll refer to tracks by these
            // keys.
            midiHelper.Load("km_stage1", "Midis\\km_stage1.mid");
            midiHelper.Load("km_stage2", "Midis\\km_stage2.mid");
            midiHelper.Load("km_gameover", "Midis\\km_gameover.mid");
            midiHelper.Load("km_start", "Midis\\km_start.mid");
            midiHelper.Load("km_crystal", "Midis\\km_crystal.mid");
            midiHelper.Load("km_ending", "Midis\\km_ending.mid");
        }

        /// <summary>
        /// Runs three passes: snail against squids (including whether a moving starfish lies in a
        /// squid's line of fire), starfish against snail and squids, and pearls against snail. A
        /// snail hit only sets removeLive, so the life is taken at the end, after the pickups of
        /// the same tick have been handled.
        /// </summary>
        private void TestCollisions()
        {
            bool removeLive = false;

            Rect snailRect = snail.GetRect(cnvMain);

            foreach (Squid s in squids)
            {
                // A squid that is already dying can neither hit the snail nor be hit again.
                if (s.IsDying) { continue; }// Don't test collision with dying squids.

                // TEST COLLISION BETWEEN SNAIL AND SQUIDS

                Rect squidRect = s.GetRect(cnvMain);
                // Cell coordinates are used for the line-of-fire test below, while pixel
                // rectangles are used for body contact.
                Point snailPoint = snail.GetCellPoint();
                Point squidPoint = s.GetCellPoint();
                if (!snail.IsDying) 
                {
                    if (snailRect.IntersectsWith(squidRect))
                    {
                        // Marks this squid as dying and records the life loss. The break ends the
                        // whole squid loop, so the remaining squids are not tested this tick.
                        s.IsDying = removeLive = true;                        
                        break;
                    }
                }

                // TEST COLLISION BETWEEN SQUIDS AND THROWN STARFISHES

                foreach (Starfish starfish in starfishes)
                {
                    if (!starfish.IsMoving) { continue; }// Don't test collision for starfishes that aren't moving.

                    Point cellPoint = starfish.GetCellPoint();

                    // Builds the cell span between the moving starfish and the snail. A squid
                    // counts as hit if it lies on the starfish's row within the x span, or on its
                    // column within the y span. For example, snail (2,5), starfish (5,5) and squid
                    // (4,5) give minWidth 2 and maxWidth 5; 4 is in range and the rows match, so
                    // it is a hit.
                    double minWidth = (cellPoint.X < snailPoint.X) ? cellPoint.X : snailPoint.X;
                    double maxWidth = (cellPoint.X > snailPoint.X) ? cellPoint.X : snailPoint.X;
                    double minHeight = (cellPoint.Y < snailPoint.Y) ? cellPoint.Y : snailPoint.Y;
                    double maxHeight = (cellPoint.Y > snailPoint.Y) ? cellPoint.Y : snailPoint.Y;

                    if (    (minWidth <= squidPoint.X &&
                            squidPoint.X <= maxWidth &&
                            cellPoint.Y == squidPoint.Y) ||

                            (minHeight <= squidPoint.Y &&
                            squidPoint.Y <= maxHeight &&
                            cellPoint.X == squidPoint.X) )
                    {
                        // Awards 10 points, plays the bubble sound, then chains the death and
                        // rebirth animations. IsDying goes back to false only in the Born
                        // callback, after both animations finish.
                        AddScore(10);
                        irrKlangEngine.Play2D("Sounds\\bulle.wav", false);
                        s.Die(() =>
                        {
                            s.Born(() =>
                            {
                                s.ResetAnimations();
                                s.IsDying = false;
                            });
                        });
                        // At most one starfish can score against a given squid per tick.
                        break;
                    }
                }
            }

            // TEST COLLISION BETWEEN STARFISHES AND SNAIL

            foreach (Starfish starfish in starfishes)
            {
                // Collected starfish are hidden, and skipping them here means they can neither be
                // picked up twice nor hit squids by rectangle.
                if (starfish.Visibility != Visibility.Visible) { continue; }

                Rect starfishRect = starfish.GetRect(cnvMain);
                Point starfishPoint = starfish.GetCellPoint();

                // On contact the snail collects the starfish: it plays the reload sound, hides it,
                // pushes it onto the collected stack and blanks its cell in mazeValues. The break
                // limits pickups to one per tick.
                if (snailRect.IntersectsWith(starfishRect))
                {
                    irrKlangEngine.Play2D("Sounds\\Reload.wav");
                    starfish.Visibility = Visibility.Hidden;
                    AddStarfish(starfish);
                    mazeValues[(int)starfishPoint.X, (int)starfishPoint.Y] = ' ';
                    break;
                }

                // Only a starfish in flight can hit a squid by rectangle overlap; a starfish lying
                // in the maze is harmless.
                if (!starfish.IsMoving) { continue; }

                foreach (Squid s in squids)
                {
                    Rect squidRect = s.GetRect(cnvMain);

                    if (starfishRect.IntersectsWith(squidRect))
                    {
                        AddScore(10);
                        irrKlangEngine.Play2D("Sounds\\bulle.wav", false);
                        s.Die(() =>
                        {
                            s.ResetAnimations();
                            s.Born(() =>
                            {
                                s.ResetAnimations();
                                s.IsDying = false;
                            });
                        });
                        break;
                    }
                }
            }

            // A pearl pickup gives 100 points and plays the crystal tune. AddPearl may start
            // GoNextLevel when this is the last pearl, but the next maze loads only after a 3 s
            // delay, so hiding the pearl and blanking its cell still apply to the current maze.
            foreach (Pearl p in pearls)
            {
                if (p.Visibility != Visibility.Visible) { continue; }

                Rect pearlRect = p.GetRect(cnvMain);
                Point pearlPoint = p.GetCellPoint();

                if (snailRect.IntersectsWith(pearlRect))
                {
                    AddScore(100);
                    midiHelper.Play("km_crystal", null);
                    AddPearl(p);
                    p.Visibility = Visibility.Hidden;
                    mazeValues[(int)pearlPoint.X, (int)pearlPoint.Y] = ' ';
                    break;
                }
            }

            // On a snail hit, the game halts movement, clears the squids' animations, stops the
            // music and plays the quit sound before RemoveLive decides between losing one life and
            // game over.
            if (removeLive)
            {
                removeLive = false;
                movementHalted = true;
                foreach (Squid s in squids)
                {
                    s.ResetAnimations();
                }
                midiHelper.StopAll();       
                currentlyPlayingSound = irrKlangEngine.Play2D("Sounds\\quit.wav", false);
                RemoveLive();
            }
        }

        /// <summary>
        /// Plays stage 1, stage 2 and stage 1 again in sequence through completion callbacks; the
        /// last callback is empty, so the music stops after three tracks.
        /// </summary>
        private void PlayStage1Music()
        {
            midiHelper.Play("km_stage1", () =>
            {
                midiHelper.Play("km_stage2", () =>
                {
                    midiHelper.Play("km_stage1", () => { });
                });
            });
        }

        /// <summary>
        /// Same three-track chain as PlayStage1Music, starting from stage 2; levels after the first
        /// use this one.
        /// </summary>
        private void PlayStage2Music()
        {
            midiHelper.Play("km_stage2", () =>
            {
                midiHelper.Play("km_stage1", () =>
                {
                    midiHelper.Play("km_stage2", () => { });
                });
            });
        }

        /// <summary>
        /// Starts the snail's and every squid's birth animation and clears their dying flags. Each
        /// squid's queued moves are cleared and its own MovementHalted is released only when its
        /// birth animation completes.
        /// </summary>
        private void ResetPositions()
        {
            snail.Born(null);
            snail.IsDying = false;
            for (int i = 0; i < squids.Count(); i++)
            {
                // The copy into iSquid is needed because the Born callback runs later. Capturing
                // the loop variable i would read squids[4] by then and throw.
                Squid iSquid = squids[i];
                iSquid.Born(() =>
                {
                    iSquid.ClearAnimationQueue();
                    iSquid.MovementHalted = false;
                });
                iSquid.IsDying = false;
            }
        }

        private void EnableMovement(int index)
        {
        }

        /// <summary>
        /// Builds the fixed 15 by 10 layout of 60 pixel cells that the wall controls are placed
        /// into by Grid.Column and Grid.Row.
        /// </summary>
        private void CreateMazeGrid()
        {
            for (int w = 0; w < mazeWidth; w++)
            {
                grdMaze.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(cellWidth) });
            }

            for (int h = 0; h < mazeHeight; h++)
            {
                grdMaze.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(cellWidth) });
            }
        }

        /// <summary>
        /// Resets everything for a level, then reads it. It clears the collected stacks, removes
        /// the walls, starfish and pearls, and blanks both arrays. It then reads the file row by
        /// row and finally gives each wall its neighbours. That last pass must wait until the whole
        /// file is read, because cells below and to the right are unknown while reading.
        /// </summary>
        private void LoadMaze(int level)
        {
            collectedPearls.Clear();
            collectedStarfishes.Clear();

            grdMaze.Children.Clear();
            for (int i = 0; i < starfishes.Count(); i++)
            {
                cnvMain.Children.Remove(starfishes[i]);
            }
            starfishes.Clear();

            for (int i = 0; i < pearls.Count(); i++)
            {
                cnvMain.Children.Remove(pearls[i]);
            }
            pearls.Clear();

            for (int r = 0; r < mazeGlasses.GetLength(0); r++)
            {
                for (int c = 0; c < mazeGlasses.GetLength(1); c++)
                {
                    mazeGlasses[r, c] = null;
                }
            }

            for (int r = 0; r < mazeValues.GetLength(0); r++)
            {
                for (int c = 0; c < mazeValues.GetLength(1); c++)
                {
                    mazeValues[r, c] = ' ';
                }
            }

            // The path is relative to the working directory, e.g. level 2 reads
            // "Mazes\Level2.txt"; GoNextLevel builds the same pattern to test whether a next level
            // exists.
            string path = String.Format("Mazes\\Level{0}.txt", level);

            // StreamReader throws FileNotFoundException if the level file is missing.
            using (StreamReader sr = new StreamReader(path))
            {
                int rowCount = 0;
                // Each text line is one row and each character one column. Rows or lines beyond 10
                // or 15 overflow the arrays and throw IndexOutOfRangeException, while shorter
                // lines leave the remaining cells blank.
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    for (int charInLine = 0; charInLine < line.Length; charInLine++)
                    {
                        mazeValues[charInLine, rowCount] = line[charInLine];

                        if (mazeValues[charInLine, rowCount] == '1')
                        {
                            Glass glass = new Glass();
                            glass.SetValue(Grid.ColumnProperty, charInLine);
                            glass.SetValue(Grid.RowProperty, rowCount);
                            grdMaze.Children.Add(glass);
                            mazeGlasses[charInLine, rowCount] = glass;
                        }
                        else if (mazeValues[charInLine, rowCount] == '*')
                        {
                            Starfish starfish = new Starfish();
                            // The starfish starts at canvas (0,0) behind the characters (ZIndex
                            // -1), and a zero-distance throw to its own cell over 50 ms moves it
                            // into place.
                            starfish.SetValue(Canvas.LeftProperty, 0d);
                            starfish.SetValue(Canvas.TopProperty, 0d);
                            starfish.SetValue(Panel.ZIndexProperty, -1);
                            cnvMain.Children.Add(starfish);
                            starfish.Throw(
                                new Point(charInLine, rowCount),
                                new Point(charInLine, rowCount),
                                TimeSpan.FromMilliseconds(animationMs / 6), null
                            );
                            starfishes.Add(starfish);
                        }
                        else if (mazeValues[charInLine, rowCount] == 'o')
                        {
                            // Pearls are half a cell in size, 30 by 30 pixels, and PlaceAt
                            // positions them in their cell.
                            Pearl pearl = new Pearl()
                            {
                                Width = cellWidth / 2,
                                Height = cellWidth / 2
                            };
                            pearl.SetValue(Canvas.LeftProperty, 0d);
                            pearl.SetValue(Canvas.TopProperty, 0d);
                            pearl.SetValue(Panel.ZIndexProperty, -1);
                            cnvMain.Children.Add(pearl);
                            pearl.PlaceAt(new Point(charInLine, rowCount));
                            pearls.Add(pearl);
                        }
                        else if (mazeValues[charInLine, rowCount] == 'S')
                        {
                            // Specify cell position so in following levels, the snail can stop chasing and get back to its original position.
                            snail.OriginalCellPoint = new Point(charInLine, rowCount);
                        }
                        else if ("ABCD".Contains(mazeValues[charInLine, rowCount]))
                        {
                            // Specify cell position for each squid so every squid has their own destination to go to if level finishes, etc
                            int index = "ABCD".IndexOf(mazeValues[charInLine, rowCount]);
                            squids[index].OriginalCellPoint = new Point(charInLine, rowCount);
                        }
                    }
                    rowCount++;
                }
            }

            // Neighbours outside the grid stay ' ', so a wall at (0,3) gets LeftValue ' ' while
            // its other three values come from the array.
            for (int w = 0; w < mazeWidth; w++)
            {
                for (int h = 0; h < mazeHeight; h++)
                {
                    char valueTop = ' ', valueBottom = ' ', valueLeft = ' ', valueRight = ' ';

                    if (h > 0) valueTop = mazeValues[w, h - 1];
                    if (h < mazeHeight - 1) valueBottom = mazeValues[w, h + 1];
                    if (w > 0) valueLeft = mazeValues[w - 1, h];
                    if (w < mazeWidth - 1) valueRight = mazeValues[w + 1, h];

                    Glass glass = mazeGlasses[w, h];
                    if (glass != null)
                    {
                        glass.LeftValue = valueLeft;
                        glass.RightValue = valueRight;
                        glass.TopValue = valueTop;
                        glass.BottomValue = valueBottom;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the score padded to five digits in both score text blocks, e.g. 250 becomes
        /// "00250".
        /// </summary>
        private void AddScore(int points)
        {
            score += points;
            txtScore1.Text = txtScore2.Text = score.ToString("00000");
        }

        /// <summary>
        /// Takes the starfish off the canvas until it is thrown, when RemoveStarfish puts it back.
        /// </summary>
        private void AddStarfish(Starfish starfish)
        {
            cnvMain.Children.Remove(starfish);
            collectedStarfishes.Push(starfish);
            txtStarfishes2.Text = String.Format("x{0}", collectedStarfishes.Count());
        }

        /// <summary>
        /// Pop throws InvalidOperationException on an empty stack, so callers must check the count
        /// first, as Window_KeyDown does.
        /// </summary>
        private Starfish RemoveStarfish()
        {
            Starfish starfish = collectedStarfishes.Pop();
            txtStarfishes2.Text = String.Format("x{0}", collectedStarfishes.Count());
            cnvMain.Children.Add(starfish);
            return starfish;
        }

        /// <summary>
        /// The level ends when the collected count equals the number of pearls loaded.
        /// </summary>
        private void AddPearl(Pearl pearl)
        {
            cnvMain.Children.Remove(pearl);
            collectedPearls.Push(pearl);
            txtPearls2.Text = String.Format("x{0}", collectedPearls.Count());
            if (collectedPearls.Count() == pearls.Count()) { GoNextLevel(); }
        }

        /// <summary>
        /// Pops the most recently collected pearl and puts it back on the canvas.
        /// </summary>
        private Pearl RemovePearl()
        {
            stkPearl.Children.RemoveAt(0);
            Pearl pearl = collectedPearls.Pop();
            cnvMain.Children.Add(pearl);
            return pearl;
        }

        private void AddLive()
        {
            lives++;
            txtLives2.Text = String.Format("x{0}", lives);
        }

        /// <summary>
        /// lives counts spare lives. Starting from 3, the first three hits each take one away, and
        /// a hit at 0 ends the game. Game over plays the death animation, shows "Game Over" and the
        /// game-over tune. When the tune ends, it reloads the current level, restores three lives
        /// and shows the splash screen; score and level are kept.
        /// </summary>
        private void RemoveLive()
        {
            if (lives == 0)
            {
                snail.Die(() => { this.ResetPositions(); });
                snail.ResetAnimations();
                gameOverScreen.Text = "Game Over";

                Storyboard sb = this.FindResource("sbGameOver") as Storyboard;
                sb.Begin();

                midiHelper.Play("km_gameover", () => 
                {
                    // Invoke runs these UI changes on the window's dispatcher. movementHalted
                    // stays true until Space is pressed on the splash screen.
                    this.Dispatcher.Invoke(new Action(() => { this.LoadMaze(level); this.AddLive(); this.AddLive(); this.AddLive();
                        Storyboard sb2 = this.FindResource("sbSplashScreen") as Storyboard;
                        sb2.Begin();              
                    }));
                });

            }
            else
            {
                lives--;
                txtLives2.Text = String.Format("x{0}", lives);
                snail.Die(() => { this.ResetPositions(); });
                snail.ResetAnimations();

                // Interval followed by Take(1) acts as a one-shot 3 s delay, after which the stage
                // 1 music restarts and movement resumes.
                Observable.Interval(TimeSpan.FromMilliseconds(3000)).Take(1).Subscribe(e =>
                {
                    PlayStage1Music();
                    movementHalted = false;
                });
           }
       }

        /// <summary>
        /// Halts play and stops the music, then checks for the next level's file. If there is none,
        /// it shows "Congratulations!" and the ending tune, then returns to the splash screen.
        /// </summary>
        private void GoNextLevel()
        {
            // Stop music
            movementHalted = true;
            midiHelper.StopAll();
            
            // Display winner screen if there is no next level...
            string path = String.Format("Mazes\\Level{0}.txt", level + 1);
            if (!File.Exists(path))
            {
                midiHelper.StopAll();
                gameOverScreen.Text = "Congratulations!";
                Storyboard sb1 = this.FindResource("sbGameOver") as Storyboard;
                sb1.Begin();
                midiHelper.Play("km_ending", () =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Storyboard sb2 = this.FindResource("sbSplashScreen") as Storyboard;
                        sb2.Begin();
                    }));
                });
            }
                // Otherwise, play the next level
            else 
            {
                // Otherwise it plays a sound, adds a 200 point bonus and waits 3 s.
                irrKlangEngine.Play2D("Sounds\\bjp.wav", false);

                AddScore(200);
                Observable.Interval(TimeSpan.FromMilliseconds(3000)).Take(1).Subscribe(e =>
                    {
                            // The Rx interval fires on a thread-pool thread, so the level change
                            // is marshalled onto the dispatcher. The level is incremented before
                            // loading, and play resumes only after the start jingle ends.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                level++;
                                LoadMaze(level);
                                ResetPositions();
                                levelScreen.LevelNumber = level;
                                Storyboard sb = this.FindResource("sbLevel") as Storyboard;
                                sb.Begin();
                                midiHelper.Play("km_start", () =>
                                {
                                    movementHalted = false;
                                    PlayStage2Music();

                                });
                            }));               
                    });
            }
        }

        #region Events

        /// <summary>
        /// Arrow keys become a unit step, e.g. Left gives (-1,0). Space either starts the game from
        /// the splash screen or throws a starfish. Any other key leaves the step at (0,0), which is
        /// still passed to TryMoveXY.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            int x = 0;
            int y = 0;
            bool spacePressed = false;
            switch (e.Key)
            {
                case Key.Right:
                    x = 1;
                    break;
                case Key.Left:
                    x = -1;
                    break;
                case Key.Up:
                    y = -1;
                    break;
                case Key.Down:
                    y = 1;
                    break;
                case Key.Space:
                    spacePressed = true;
                    break;
                default:
                    break;
            }

            if (spacePressed)
            {
                // A fully opaque splash screen means the game is waiting to start, so Space starts
                // it instead of throwing.
                if (splashScreen.Opacity == 1)
                {
                    levelScreen.LevelNumber = level;
                    Storyboard sb0 = this.FindResource("sbStart") as Storyboard;
                    sb0.Begin();
                    Storyboard sb = this.FindResource("sbLevel") as Storyboard;
                    sb.Begin();

                    midiHelper.StopAll();
                    midiHelper.Play("km_start", () =>
                    {
                        movementHalted = false;
                        PlayStage1Music();
                    });
                }
                else
                {
                    // A throw needs at least one collected starfish, which also keeps
                    // RemoveStarfish from popping an empty stack.
                    if (collectedStarfishes.Count() > 0)
                    {
                        Point starfishPoint1 = snail.GetCellPoint();
                        Starfish starfish = RemoveStarfish();

                        int directionX = 0;
                        int directionY = 0;

                        switch (snail.SnailDirection)
                        {
                            case SnailDirection.Right:
                                directionX = 1;
                                directionY = 0;
                                break;
                            case SnailDirection.Left:
                                directionX = -1;
                                directionY = 0;
                                break;
                            case SnailDirection.Down:
                                directionX = 0;
                                directionY = 1;
                                break;
                            case SnailDirection.Up:
                                directionX = 0;
                                directionY = -1;
                                break;
                        }

                        int targetX = (int)(starfishPoint1.X);
                        int targetY = (int)(starfishPoint1.Y);

                        Point starfishPoint2 = new Point(targetX, targetY);

                        // Scans up to three cells in the facing direction and stops at the first
                        // wall. For example, snail (5,2) facing right with a wall at (7,2) lands
                        // at (6,2) with displace 1, taking 100 ms. A wall directly ahead gives
                        // displace 0, a zero-length throw onto the snail's own cell.
                        int displace = 0;
                        for (int d = 1; d <= 3; d++)
                        {
                            targetX = (int)(starfishPoint1.X + d * directionX);
                            targetY = (int)(starfishPoint1.Y + d * directionY);

                            if ((targetX >= 0) && (targetX < mazeWidth) && (targetY >= 0) && (targetY < mazeHeight))
                            {
                                if (mazeValues[targetX, targetY] == '1') { break; }
                                starfishPoint2 = new Point(targetX, targetY);
                                displace = d;
                            }
                        }
                        irrKlangEngine.Play2D("Sounds\\boomerang.wav");
                        // When the throw ends, any squid on the travelled segment's row or column
                        // span is killed; the break ensures only the first squid found is hit.
                        starfish.Throw(starfishPoint1, starfishPoint2, TimeSpan.FromMilliseconds(animationMs / 3d * displace), () =>
                        {
                            Point starfishPoint = starfish.GetCellPoint();
                            foreach (Squid s in squids)
                            {
                                Point squidPoint = s.GetCellPoint();
                                // This span runs from the throw's start to its end, unlike the
                                // snail-to-starfish span in TestCollisions, and is checked against
                                // the starfish's final cell.
                                double minWidth = (starfishPoint1.X < starfishPoint2.X) ? starfishPoint1.X : starfishPoint2.X;
                                double maxWidth = (starfishPoint1.X < starfishPoint2.X) ? starfishPoint2.X : starfishPoint1.X;
                                double minHeight = (starfishPoint1.Y < starfishPoint2.Y) ? starfishPoint1.Y : starfishPoint2.Y;
                                double maxHeight = (starfishPoint1.Y < starfishPoint2.Y) ? starfishPoint2.Y : starfishPoint1.Y;
                                if (   (minWidth <= squidPoint.X &&
                                        squidPoint.X <= maxWidth &&
                                        starfishPoint.Y == squidPoint.Y) ||

                                        (minHeight <= squidPoint.Y &&
                                        squidPoint.Y <= maxHeight &&
                                        starfishPoint.X == squidPoint.X))
                                {
                                    irrKlangEngine.Play2D("Sounds\\bulle.wav", false);
                                    s.Die(() =>
                                    {

                                        s.IsDying = true;
                                        s.Born(() => s.ResetAnimations());
                                    });
                                    break;
                                }
                            }
                        });


                    }
                }
            }
            else
            {
                // Snail moves are ignored while play is halted.
                if (!movementHalted)
                {
                    snail.TryMoveXY(new Point(x, y));
                }
            }
        }

        #endregion

        /// <summary>
        /// Releases the MIDI resources, then shuts down the application.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            midiHelper.DisposeAll();
            Application.Current.Shutdown();
        }
    }
}
