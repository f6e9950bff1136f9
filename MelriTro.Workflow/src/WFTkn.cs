/*
 * Holds one lexical token from WFTknizer: its type, the raw text it covers and the 1-based line
 * and column where it starts. All four properties can be changed after construction.
 */
using System;

namespace MelriTro.Workflow
{
    public class WFTkn
    {
        private int _lineIndex;
        private int _columnIndex;
        private TokenType _type;
        private string _tokenString;

        public WFTkn(TokenType type, int lineIndex, int columnIndex, string tokenString)
        {
            _lineIndex = lineIndex;
            _columnIndex = columnIndex;
            _type = type;
            _tokenString = tokenString;
        }

        public TokenType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public int LineIndex
        {
            get { return _lineIndex; }
            set { _lineIndex = value; }
        }

        public int ColumnIndex
        {
            get { return _columnIndex; }
            set { _columnIndex = value; }
        }

        public string TokenString
        {
            get { return _tokenString; }
            set { _tokenString = value; }
        }

        public override string ToString()
        {
            return "[" + _type.ToString() + "(" + ((int)_type).ToString() + "):" + _lineIndex.ToString() + ":" + _columnIndex.ToString() + ":" + _tokenString + "]";
        }
    }
}
