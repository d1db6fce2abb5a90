using System.Windows;
using System.Windows.Controls;

namespace SnailQuest.Controls
{
    /// <summary>
    /// Interaction logic for Glass.xaml
    /// </summary>
    public partial class Glass : UserControl
    {
        private const char glassValue = '1';
        private const double edgeWidth = 2;

        // Maze values of the four neighbouring cells.
        private char leftValue = ' ';
        private char rightValue = ' ';
        private char topValue = ' ';
        private char bottomValue = ' ';

        public Glass()
        {
            InitializeComponent();
        }

        // Opens the sides that face another glass block, so neighbouring blocks join into one wall.
        private void UpdateEdges()
        {
            brdGlass.BorderThickness = new Thickness(
                leftValue == glassValue ? 0 : edgeWidth,
                topValue == glassValue ? 0 : edgeWidth,
                rightValue == glassValue ? 0 : edgeWidth,
                bottomValue == glassValue ? 0 : edgeWidth);
        }

        public char LeftValue
        {
            set { leftValue = value; UpdateEdges(); }
        }

        public char RightValue
        {
            set { rightValue = value; UpdateEdges(); }
        }

        public char TopValue
        {
            set { topValue = value; UpdateEdges(); }
        }

        public char BottomValue
        {
            set { bottomValue = value; UpdateEdges(); }
        }
    }
}
