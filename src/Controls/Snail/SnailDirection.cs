/*
 * Defines four direction values: left, right, up and down.
 */
namespace SnailQuest.Controls
{
    public enum SnailDirection { Left, Right, Up, Down }
}
