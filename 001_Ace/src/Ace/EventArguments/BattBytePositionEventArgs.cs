/*
 * Event data giving a BattByte's place as a row and column, plus its string number and its
 * position within that string.
 */
namespace Ace.EventArguments
{
    public class BattBytePositionEventArgs : System.EventArgs
    {
        public int Row { get; }

        public int Column { get; }

        public int String { get; }

        public int PositionInString { get; }

        public BattBytePositionEventArgs(int row, int column, int s, int positionInString)
        {
            Row = row;
            Column = column;
            String = s;
            PositionInString = positionInString;
        }
    }
}
