/*
 * Turns a date-constant expression, a constant name optionally followed by plus or minus a whole
 * number of days, into an eight-digit year-month-day string. The constructor parses the text once
 * into three fields: the constant, the operator and the day count. ConvertConstExpToValue later
 * reads those fields, takes the local current date, finds the constant's anchor date, shifts it
 * through SetDate when the count is non-zero, and pads month and day through SetDayAndMonth. The
 * public properties write the same fields, so changing them after construction changes the result
 * without reparsing, and setting Expression alters only the stored text.
 */
#region Using Directives

using System;
using Microsoft.Extensions.Logging;

#endregion

namespace Talberen.Core.ClientData
{
    public class DateConstantManipulator
    {
        #region Private/Protected Variables

        /// <summary>
        /// Normalised text of the parsed expression; stays empty when the input is null, empty or
        /// splits into neither one nor three parts.
        /// </summary>
        string expression = string.Empty;

        /// <summary>
        /// Parsed constant; keeps the enum's default value when parsing returns early or the input
        /// has an unsupported shape.
        /// </summary>
        DateConstants _enmDateConstant;

        /// <summary>
        /// True for '+', false for '-' or when no operator was given; only read when the day count
        /// is non-zero.
        /// </summary>
        bool _blnIsAdditionOperator;

        /// <summary>
        /// Day offset; 0 both for a bare constant and for an explicit '+0', and either case takes
        /// the unshifted branch of the conversion.
        /// </summary>
        int _intExpValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Parsing happens here, so malformed input throws at construction rather than at
        /// conversion.
        /// </summary>
        public DateConstantManipulator(string pstrDateConstExpression)
        {
            ParseDateConstExpression(pstrDateConstExpression);
        }

        #endregion

        #region Public Properties

        public string Expression
        {
            get { return expression; }
            set { expression = value; }
        }

        public DateConstants DateConstantName
        {
            get { return _enmDateConstant; }
            set { _enmDateConstant = value; }
        }

        public bool IsAdditionOperator
        {
            get { return _blnIsAdditionOperator; }
            set { _blnIsAdditionOperator = value; }
        }

        public int ExpValue
        {
            get { return _intExpValue; }
            set { _intExpValue = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The result is built by concatenating the int year with two-character month and day
        /// strings, e.g. month 3 and day 5 give the year followed by "0305". Any constant not
        /// handled below leaves the result empty.
        /// </summary>
        public string ConvertConstExpToValue()
        {
            string result = string.Empty;
            string day = null, month = null;
            // The time part is dropped so day arithmetic works on whole local dates.
            DateTime sysDate = DateTime.Now.Date, tmpDate;
            // Zero offset: the anchor date is used as is and the operator is ignored.
            if (_intExpValue == 0)
            {
                switch (_enmDateConstant)
                {
                    case DateConstants.StartOfYear:
                        day = "01";
                        month = "01";
                        // The values are already two digits, so padding leaves them unchanged and
                        // the result is the current year followed by "0101".
                        SetDayAndMonth(ref day, ref month);
                        result = sysDate.Year + month + day;
                        break;
                    case DateConstants.EndOfYear:
                        day = "31";
                        month = "12";
                        SetDayAndMonth(ref day, ref month);
                        result = sysDate.Year + month + day;
                        break;
                    case DateConstants.StartOfMonth:
                        day = "01";
                        month = sysDate.Month.ToString();
                        SetDayAndMonth(ref day, ref month);
                        result = sysDate.Year + month + day;
                        break;
                    case DateConstants.EndOfMonth:
                        // Last day of the month: step to the first day of the next month, rolling
                        // month 12 over to month 1 of the next year, then go back one day, which
                        // yields 28, 29, 30 or 31 as the calendar requires.
                        tmpDate = (sysDate.Month == 12 ? new DateTime(sysDate.Year + 1, 1, 1) : new DateTime(sysDate.Year, sysDate.Month + 1, 1)).AddDays(-1);
                        day = tmpDate.Day.ToString();
                        month = tmpDate.Month.ToString();
                        SetDayAndMonth(ref day, ref month);
                        result = tmpDate.Year + month + day;
                        break;
                    case DateConstants.StartOfWeek:
                        // DayOfWeek counts Sunday as 0 through Saturday as 6, so subtracting it
                        // lands on the Sunday of the current week; on a Wednesday (3) this steps
                        // back three days.
                        tmpDate = sysDate.AddDays(-Convert.ToDouble(sysDate.DayOfWeek));
                        day = tmpDate.Day.ToString();
                        month = tmpDate.Month.ToString();
                        SetDayAndMonth(ref day, ref month);
                        result = tmpDate.Year + month + day;
                        break;
                    case DateConstants.EndOfWeek:
                        // Sunday of the current week plus six days gives the Saturday; on a
                        // Saturday (6) the net offset is 0 and today is returned.
                        tmpDate = sysDate.AddDays(-Convert.ToDouble(sysDate.DayOfWeek) + 6);
                        day = tmpDate.Day.ToString();
                        month = tmpDate.Month.ToString();
                        SetDayAndMonth(ref day, ref month);
                        result = tmpDate.Year + month + day;
                        break;
                    case DateConstants.Today:
                        day = sysDate.Day.ToString();
                        month = sysDate.Month.ToString();
                        SetDayAndMonth(ref day, ref month);
                        result = sysDate.Year + month + day;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Non-zero offset: each case builds the same anchor date as the branch above, then
                // SetDate moves it forward or back by the day count before formatting.
                switch (_enmDateConstant)
                {
                    case DateConstants.StartOfYear:
                        tmpDate = new DateTime(sysDate.Year, 1, 1);
                        tmpDate = SetDate(tmpDate);
                        day = tmpDate.Day.ToString();
                        month = tmpDate.Month.ToString();
                        SetDayAndMonth(ref day, ref month);
                        result = tmpDate.Year + month + day;
                        break;
                    case DateConstants.EndOfYear:
                        tmpDate = new DateTime(sysDate.Year, 12, 31);
                        tmpDate = SetDate(tmpDate);
                        day = tmpDate.Day.ToString();
                        month = tmpDate.Month.ToString();
                        SetDayAndMonth(ref day, ref month);
                        result = tmpDate.Year + month + day;
                        break;
                    case DateConstants.StartOfMonth:
                        tmpDate = new DateTime(sysDate.Year, sysDate.Month, 1);
                        tmpDate = SetDate(tmpDate);
                        day = tmpDate.Day.ToString();
                        month = tmpDate.Month.ToString();
                        SetDayAndMonth(ref day, ref month);
                        result = tmpDate.Year + month + day;
                        break;
                    case DateConstants.EndOfMonth:
                        // Same month-end rule as the zero-offset branch, written out: December
                        // rolls over to January of the next year before stepping back one day.
                        if (sysDate.Month == 12)
                        {
                            var month1 = 1;
                            var year = sysDate.Year + 1;
                            tmpDate = new DateTime(year, month1, 1);
                        }
                        else
                        {
                            tmpDate = new DateTime(sysDate.Year, sysDate.Month + 1, 1);
                        }
                        tmpDate = tmpDate.AddDays(-1);
                        // The offset is applied after the month end is found, so EndOfMonth + 1
                        // gives the first day of the next month.
                        tmpDate = SetDate(tmpDate);
                        day = tmpDate.Day.ToString();
                        month = tmpDate.Month.ToString();
                        SetDayAndMonth(ref day, ref month);
                        result = tmpDate.Year + month + day;
                        break;
                    case DateConstants.StartOfWeek:
                        tmpDate = sysDate.AddDays(-Convert.ToDouble(sysDate.DayOfWeek));
                        tmpDate = SetDate(tmpDate);
                        day = tmpDate.Day.ToString();
                        month = tmpDate.Month.ToString();
                        SetDayAndMonth(ref day, ref month);
                        result = tmpDate.Year + month + day;
                        break;
                    case DateConstants.EndOfWeek:
                        tmpDate = sysDate.AddDays(-Convert.ToDouble(sysDate.DayOfWeek) + 6);
                        tmpDate = SetDate(tmpDate);
                        day = tmpDate.Day.ToString();
                        month = tmpDate.Month.ToString();
                        SetDayAndMonth(ref day, ref month);
                        result = tmpDate.Year + month + day;
                        break;
                    case DateConstants.Today:
                        tmpDate = sysDate;
                        tmpDate = SetDate(tmpDate);
                        day = tmpDate.Day.ToString();
                        month = tmpDate.Month.ToString();
                        SetDayAndMonth(ref day, ref month);
                        result = tmpDate.Year + month + day;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        #endregion

        #region Private/Protected Methods

        /// <summary>
        /// Applies the parsed operator and day count to the given date; e.g. operator '-' with
        /// count 10 moves the date ten days back.
        /// </summary>
        private DateTime SetDate(DateTime pdtConst)
        {
            try
            {
                // AddDays throws when the shifted date falls outside the range DateTime can
                // represent, which a very large day count can cause.
                pdtConst = _blnIsAdditionOperator ? pdtConst.AddDays(_intExpValue) : pdtConst.AddDays(-_intExpValue);
            }
            catch (Exception ex)
            {
                Talberen.Common.Logging.TalberenLogger.Instance.LogError("Error while adding days : ", ex);
                // The original error is logged above and replaced by an exception carrying only a
                // resource message, so callers see that message rather than the range error.
                throw new Exception(Talberen.Core.ClientData.Resources.AppResource.IDM_QueryNotExecuted);
            }
            return pdtConst;
        }

        /// <summary>
        /// Accepts either a bare constant name or constant, operator and whole number; null or
        /// empty input returns with every field at its default.
        /// </summary>
        private void ParseDateConstExpression(string pstrDateConstExpression)
        {
            if (string.IsNullOrEmpty(pstrDateConstExpression))
                return;
            // Spaces are removed first and then put back only around the operators, so "EndOfWeek
            // - 2" and "EndOfWeek-2" both split into exactly three parts.
            pstrDateConstExpression = pstrDateConstExpression.Replace(" ", "");
            pstrDateConstExpression = pstrDateConstExpression.Replace("+", " + ");
            pstrDateConstExpression = pstrDateConstExpression.Replace("-", " - ");
            // Input with more than one operator, such as "Today+1+2", splits into five parts and
            // matches neither branch below, so it returns without an error and with default
            // fields.
            string[] arrayExp = pstrDateConstExpression.Split(' ');
            if (arrayExp.Length == 1)
            {
                // IsDefined on a string matches member names case-sensitively, so "today" is
                // rejected here even though the TryParse below ignores case.
                bool blnIsValidConst = Enum.IsDefined(typeof(DateConstants), arrayExp[0]);
                if (!blnIsValidConst)
                {
                    throw new Exception(Talberen.Core.ClientData.Resources.AppResource.IDM_InvalidDateExp);
                }
                // The name was validated just above, so the TryParse result is not checked.
                Enum.TryParse<DateConstants>(arrayExp[0], true, out _enmDateConstant);
                expression = _enmDateConstant.ToString();
            }
            else if (arrayExp.Length == 3)
            {
                bool blnIsValidConst = Enum.IsDefined(typeof(DateConstants), arrayExp[0]);
                if (!blnIsValidConst)
                {
                    throw new Exception(Talberen.Core.ClientData.Resources.AppResource.IDM_InvalidDateExp);
                }
                Enum.TryParse<DateConstants>(arrayExp[0], true, out _enmDateConstant);
                if (arrayExp[1].Equals("+"))
                    _blnIsAdditionOperator = true;
                else if (arrayExp[1].Equals("-"))
                    _blnIsAdditionOperator = false;
                else
                    throw new Exception(Talberen.Core.ClientData.Resources.AppResource.IDM_InvalidDateExp);
                // Only a plain whole number parses; a sign cannot reach this part because '+' and
                // '-' were split off, and text such as "2.5" throws.
                blnIsValidConst = Int32.TryParse(arrayExp[2], out _intExpValue);
                if (!blnIsValidConst)
                {
                    throw new Exception(Talberen.Core.ClientData.Resources.AppResource.IDM_InvalidDateExp);
                }
                // Rebuilds the text in normalised form with single spaces around the sign; e.g.
                // "Today+007" becomes "Today + 7".
                expression = _enmDateConstant + " " + (_blnIsAdditionOperator ? "+" : "-") + " " + _intExpValue;
            }
        }

        /// <summary>
        /// Left-pads day and month to two characters; e.g. "5" and "3" become "05" and "03". Both
        /// branches pad the month the same way, so the day check only decides whether the day is
        /// padded.
        /// </summary>
        private static void SetDayAndMonth(ref string pstrDay, ref string pstrMonth)
        {
            if (pstrDay.Length == 1)
            {
                pstrDay = "0" + pstrDay;
                if (pstrMonth.Length == 1)
                    pstrMonth = "0" + pstrMonth;
            }
            else
            {
                if (pstrMonth.Length == 1)
                    pstrMonth = "0" + pstrMonth;
            }
        }
        #endregion Private/Protected Methods
    }

}
