using System;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace MelriTro.WF.Services
{
	/// <summary>
	///		A string manipulation object that facilitates multiple, successive uses of
	///	and searches for substrings.
	/// </summary>
	public class StringManipulator
	{
        private int position = 0;
        private StringBuilder stringBuilder;
        private string[] matches;
        private int[] positions;
        private string result = null;
        private int intResult = 0;
        private Hashtable searchHashtable = new Hashtable();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="theValue">The value for this object to manipulate.</param>
        public StringManipulator(string theValue)
        {
			stringBuilder = new StringBuilder(theValue, (theValue.Length * 6) / 5);
        }

		/// <summary>
		/// The position at which the next search with start.
		/// </summary>
        public int Position { get { return position; }  set { position = value; } }

		/// <summary>
		/// The value of the StringBuilder instance.
		/// </summary>
        public string Value { get { return stringBuilder.ToString(); } }

		/// <summary>
		/// The result of the last successful value-returning method.
		/// @see Left, Right, SubstringUntil, ReplaceUntil.
		/// </summary>
        public string Result { get { return result; } }

		/// <summary>
		/// The result of the last ReplaceUntil.
		/// </summary>
        public int IntResult { get { return intResult; } }

		/// <summary>
		/// An array of the strings matched by the indicated group via the last
		/// FindRegex operation.
		/// </summary>
		/// <see cref="FindRegex"/>
        public string[] Matches { get { return matches; } }

		/// <summary>
		/// An array of string indexes at which the match for each group is found.
		/// </summary>
		/// <see cref="FindRegex"/>
        public int[] Positions { get { return positions; } }

		/// <summary>
		/// Moves the position forward the indicated number of characters.
		/// </summary>
		/// <param name="theCount">The number of characters.</param>
		/// <returns>This object, manipulated.</returns>
        public StringManipulator Forward(int theCount)
        {
            position += theCount;
            if (position > stringBuilder.Length - 1 || position < 0)
            {
                position = -1;
            }
            return this;
        }

		/// <summary>
		/// Moves the position backward by the indicated number of characters.
		/// </summary>
		/// <param name="theCount">The number of characters.</param>
		/// <returns>This object, manipulated.</returns>
		public StringManipulator Back(int theCount)
        {
            return Forward(-theCount);
        }

        private WFSearch GetSearch(string theFind)
        {
            WFSearch wFSearch = (WFSearch) searchHashtable[theFind];
            if (wFSearch == null)
            {
                wFSearch = new WFSearch(theFind);
                searchHashtable[theFind] = wFSearch;
            }
            return wFSearch;
        }

        private int Search(string theFind, int theStartIndex, int theLength, bool caseInsensitive)
        {
            WFSearch wFSearch = GetSearch(theFind);
            return wFSearch.Match(stringBuilder, theStartIndex, theLength, caseInsensitive);
        }

        private int Search(string theFind, bool caseInsensitive)
        {
            return Search(theFind, position, stringBuilder.Length - position, caseInsensitive);
        }

		/// <summary>
		/// Finds the next string, starting at the current position, that matches
		/// a given string; moves the position to just after the found string unless
		/// PositionAtStart is passed as the positionType.
		/// </summary>
		/// <param name="theFind">The string to find.</param>
		/// <param name="theFindType">The type of find, case sensitive or case insensitive.</param>
		/// <param name="thePositionType">The indicator of the type of position movement after the find.</param>
		/// <returns>This object, manipulated.</returns>
		public StringManipulator Find(string theFind, FindType theFindType, PositionType thePositionType)
        {
            int index = -1;
            index = Search(theFind, theFindType == FindType.CaseInsensitive);
            if (index == -1 || thePositionType == PositionType.PositionAtStart)
            {
                position = index;
            }
            else
            {
                position = index + theFind.Length;
            }
            return this;
        }

		/// <summary>
		/// Finds the next string, moving in reverse from the current position, that matches
		/// a gien string;  moves the position to the before the found string if
		/// PositionAtStart is passed as the position type.
		/// </summary>
		/// <param name="theFind">The string to find.</param>
		/// <param name="theFindType">The type of find, case sensitive or case insensitive.</param>
		/// <param name="thePositionType">The indicator of the type of position movement after the find.</param>
		/// <returns>This object, manipulated.</returns>
		public StringManipulator ReverseFind(string theFind, FindType theFindType, PositionType thePositionType)
        {
            int index = -1;
            int found = -1;
            int searchIndex = position;
            do
            {
                searchIndex -= theFind.Length;
                found = Search(theFind, searchIndex, position - searchIndex, theFindType == FindType.CaseInsensitive);
            } while (found == -1 && searchIndex >= 0);
            index = found;
            if (index == -1 || thePositionType == PositionType.PositionAtStart)
            {
                position = index;
            }
            else
            {
                position = index + theFind.Length;
            }
            return this;
        }

		/// <summary>
		/// Finds all strings that match a given regular expression and sets
		/// this StringManipulator's matches and positions arrays with the results.
		/// </summary>
		/// <param name="theFind">The regular expression to find.</param>
		/// <param name="theGroup">The group to evaluate for this item.</param>
		/// <returns>This object, manipulated.</returns>
		/// <seealso cref="Matches"/>
		/// <seealso cref="Positions"/>
		public StringManipulator FindRegex(string theFind, int theGroup)
        {
            ArrayList matchesList = new ArrayList();
            ArrayList positionsList = new ArrayList();
            Match match = Regex.Match(Value, theFind);
			while(match.Success)
            {
                matchesList.Add(match.Groups[theGroup].Value);
                positionsList.Add(match.Groups[theGroup].Index);
				match = match.NextMatch();
            }
            matches = (string[]) matchesList.ToArray(typeof(string));
            positions = (int[]) positionsList.ToArray(typeof(int));
            return this;
        }

		/// <summary>
		/// Replaces the string at the current location, the length of which is determined
		/// by the theCount parameter.
		/// </summary>
		/// <param name="theReplace">The string with which to replce.</param>
		/// <param name="theCount">The number of characters to replace, starting at the position.</param>
		/// <returns>This object, manipulated.</returns>
		public StringManipulator Replace(string theReplace, int theCount)
        {
            stringBuilder.Remove(position, theCount);
            stringBuilder.Insert(position, theReplace);
            position += theReplace.Length;
            return this;
        }

		/// <summary>
		/// Sets the value of the Result field with the value from the current position
		/// to the first occurance of the string parameter.
		/// </summary>
		/// <param name="theEnd">The string-ending marker.</param>
		/// <returns>This object, manipulated.</returns>
		public StringManipulator SubstringUntil(string theEnd)
        {
            result = null;
            int startPos = position;
            int endPos = Search(theEnd, false);
            if (endPos != -1)
            {
                result = stringBuilder.ToString(position, endPos - position);
                position = endPos;
            }
            else
            {
                position = stringBuilder.Length;
            }
            return this;
        }

		/// <summary>
		/// Replaces the string at the current position until the parameter string
		/// is found with the first parameter string.
		/// </summary>
		/// <param name="theReplace">The string with which to replace the found string.</param>
		/// <param name="theEnd">The string for which to search.</param>
		/// <returns>This object, manipulated.</returns>
		public StringManipulator ReplaceUntil(string theReplace, string theEnd)
        {
            intResult = -1;
            result = null;
            int endPos = Search(theEnd, false);
            if (endPos != - 1)
            {
                intResult = endPos - position;
                result = stringBuilder.ToString(position, intResult);
                stringBuilder.Remove(position, intResult);
                stringBuilder.Insert(position, theReplace);
                position += theReplace.Length;
            }
            else
            {
                position = stringBuilder.Length;
            }
            return this;
        }

        /// <summary>
        /// Removes everything before the position,
        /// not including the character at position.
        /// @return This very transformed string manipulator.
        /// </summary>
        public StringManipulator Chop()
        {
            stringBuilder.Remove(0, position);
            positions = null;
            position = 0;
            return this;
        }

		/// <summary>
		/// Inserts the indicated string at the current position.
		/// </summary>
		/// <param name="theInsert">The string to insert.</param>
		/// <returns>This object, manipulated.</returns>
		public StringManipulator Insert(string theInsert)
        {
            if (position > -1)
            {
                stringBuilder.Insert(position, theInsert);
                position += theInsert.Length;
            }
            return this;
        }
        
		/// <summary>
		/// Sets the Result field to the substring from the beginning up to and including the position.
		/// </summary>
		/// <returns>This object, manipulated.</returns>
		public StringManipulator Left()
        {
            if (position >= 0)
            {
                result = stringBuilder.ToString(0, Math.Min(position+1, stringBuilder.Length));
            }
            return this;
        }

		/// <summary>
		/// Sets the Result field to the substring from the position to the end.
		/// </summary>
		/// <returns>This object, manipulated.</returns>
        public StringManipulator Right()
        {
            if (position >= 0)
            {
                result = stringBuilder.ToString(position, stringBuilder.Length - position);
            }
            return this;
        }

		/// <summary>
		/// Indicator of a case-sensitive or case-insensitive Find or ReverseFind.
		/// </summary>
        public enum FindType : short {CaseSensitive, CaseInsensitive}

		/// <summary>
		/// Indicator of whether a position should be placed immediately before the found string
		/// or after it.
		/// </summary>
		public enum PositionType : short {PositionAtStart, PositionAtEnd}
    }
}
