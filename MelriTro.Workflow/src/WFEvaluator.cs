/*
 * Evaluates workflow expressions and turns them into filter text. Input strings are tokenized by
 * WFTknizer and parsed by WFParser into a WFExpression tree. That tree is then walked recursively,
 * either by EvaluateExpression to compute a value or by printExp to build a JSON_VALUE-based
 * filter string. Truth values are carried as doubles, where 1 means true and 0 means false, so
 * comparison, logical and predicate-function results can be combined freely. Identifiers and most
 * built-in functions are resolved through the IWFVariables instance. The process and activity info
 * functions read the WF_Process and WFProcDefModel supplied to the full constructor.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using MelriTro.DAL;
using MelriTro.Workflow.Shared;
using MelriTro.SharedInfra;
using MelriTro.Workflow.Shared.Exceptions;
using Microsoft.Extensions.Logging;

namespace MelriTro.Workflow
{
    public class WFEvaluator
    {
        /// <summary>
        /// Case-insensitive store written by assignment expressions; an assignment to "X"
        /// overwrites a value stored under "x".
        /// </summary>
        private Dictionary<string, object> _variables = null;
        /// <summary>
        /// Source for identifier values and for host-backed functions such as approved, match and
        /// insitegroup. The short constructor leaves it null, so expressions that reach it cannot
        /// be evaluated there.
        /// </summary>
        private IWFVariables _IWFVariables;
        /// <summary>
        /// The running process instance read by processinfo and activityinfo. When it is null, both
        /// functions throw WFEvaluator.NullProcess.
        /// </summary>
        private WF_Process processEntity;
        private WFProcDefModel procDefModel;
        private WFContext _context;
        /// <summary>
        /// Used to turn process and assignment dates into localized strings for the info functions.
        /// </summary>
        private SVDateTime _svDT;

        private ILoggerFactory loggerFactory = null;
        private ILogger<WFEvaluator> logger = null;
        /// <summary>
        /// Gates error logging for failed logical evaluation, filter generation and variable
        /// lookup; it is initialised to true and not reassigned in this class.
        /// </summary>
        private bool logErrors = true;
        /// <summary>
        /// Set by printExp when an empty string literal is met while objEmptyColumnType is not
        /// None.
        /// </summary>
        private bool blnIsEmptyColumn = false;
        /// <summary>
        /// Mode that printExp checks for empty string literals; while it is None, empty literals
        /// are simply appended.
        /// </summary>
        private EmptyColumnType objEmptyColumnType = EmptyColumnType.None;
        private ISVNameGenService sVNameGenService = null;

        /// <summary>
        /// Full constructor for evaluating inside a running process. context must not be null,
        /// because the date helper is read from its ConfigurationContext.
        /// </summary>
        public WFEvaluator(WF_Process processEntity, IWFVariables WFVariables, WFProcDefModel procDefModel, WFContext context,ISVNameGenService sVNameGenService, ILoggerFactory loggerFactory)
        {
            this.procDefModel = procDefModel;
            _variables = new Dictionary<String, object>(StringComparer.InvariantCultureIgnoreCase);
            _IWFVariables = WFVariables;
            this.processEntity = processEntity;
            _context = context;
            _svDT = context.ConfigurationContext._svDT;
            this.loggerFactory = loggerFactory;
            this.sVNameGenService = sVNameGenService;
              // Each evaluator builds its own typed logger from the supplied factory. The same
              // factory is handed to every WFParser created later.
              logger = new Logger<WFEvaluator>(loggerFactory);
        }

        /// <summary>
        /// Lightweight constructor that sets only the date helper and logging. Process, definition,
        /// variable source and name service stay null, so only literals, operators and the
        /// functions that do not touch them (date, days, tonumber, todatetime, tostring) work.
        /// </summary>
        public WFEvaluator(SVDateTime svDT, ILoggerFactory loggerFactory)
        {
            _variables = new Dictionary<String, object>(StringComparer.InvariantCultureIgnoreCase);
            _svDT = svDT;
            this.loggerFactory = loggerFactory;
            logger = new Logger<WFEvaluator>(loggerFactory);
        }



        /// <summary>
        /// Parses and evaluates a condition and maps the result to a bool. The result must be a
        /// double, and only exactly 1 counts as true. For example, "2 &gt; 1" yields 1d and returns
        /// true, while an expression yielding 2d returns false. A string, DateTime or null result
        /// throws WFEvaluator.LogicalExpressionError.
        /// </summary>
        public bool EvaluateLogicalExp(string input)
        {
            logger.LogDebug("Entering");
            logger.LogDebug("Input: {0}", input);


            bool retVal = false;
            string toTrim = " ";
            // Only trailing space characters are removed, and this happens before the try block,
            // so a null input fails here without the catch logging. Leading spaces and trailing
            // tabs are kept.
            input = input.TrimEnd(toTrim.ToCharArray());
            // A blank condition, such as "   " after trimming, is treated as satisfied, unlike
            // EvaluateExp, which returns null.
            if (input.Length == 0)
            {
                logger.LogDebug("Exiting");

                return true;
            }

            try
            {

                var lexer = WFTknizer.fromStringToTextReader(input);

                var p = new WFParser(lexer, loggerFactory);
                // The empty argument is the same one EvaluateExp and GetParameters pass;
                // GenerateFilter passes "db" instead.
                WFExpression exp = p.Parse("");
                object result = Evaluate(exp);
                // A boxed double must be unboxed as double. Int or float results fall into the
                // error branch even when they equal 1.
                if (result is double)
                    retVal = (double)result == 1;
                else
                {

                    if (logErrors)
                    {
                        logger.LogError("'" + input + "' is not a logical expression");
                    }

                    var errorMessage = $"The expression '{input}' is not a logical expression.";
                    throw new WorkflowException("WFEvaluator.LogicalExpressionError", errorMessage);
                }


                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Return: {0}", retVal);
                }

                logger.LogDebug("Exiting");

                return retVal;
            }
            catch (Exception ex)
            {
                // Every failure is logged here and rethrown unchanged. This includes the
                // LogicalExpressionError raised above, so that error is logged twice when
                // logErrors is true.
                logger.LogError(ex, "Error thronw in evaluating logic");
                throw;
            }
        }

        /// <summary>
        /// Parses and evaluates an expression and returns the raw value. That value is a double for
        /// numbers, truth values and counts, a string for text and info functions, a DateTime from
        /// date or todatetime, or whatever the variable source returns for an identifier. Input
        /// that is empty after trimming trailing spaces returns null.
        /// </summary>
        public object EvaluateExp(string input)
        {
            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Input: {0}", input);
            }


            string toTrim = " ";
            input = input.TrimEnd(toTrim.ToCharArray());
            if (input.Length == 0)
            {
                logger.LogDebug("Exiting");
                return null;
            }

            try
            {
                var lexer = WFTknizer.fromStringToTextReader(input);
                var p = new WFParser(lexer, loggerFactory);
                WFExpression exp = p.Parse("");
                object result = Evaluate(exp);
                logger.LogDebug("Exiting");

                return result;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error thrown:" + ex.Message);
                throw;
            }
        }


        /// <summary>
        /// Translates a condition into filter text in which each identifier becomes a JSON_VALUE
        /// lookup into the [Data] column. It returns null when input is null or blank, and
        /// otherwise the string built by printExp. fieldDefs is only enumerated when debug logging
        /// is on.
        /// </summary>
        public string GenerateFilter(string input, Hashtable fieldDefs)
        {
            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Input: {0}", input);
                foreach (var key in fieldDefs.Keys)
                {
                    logger.LogDebug("Field: {0}", key);
                }
            }


            string toTrim = " ";
            String caml = null;
            if (input != null)
            {
                // Trailing spaces are stripped first. The later Trim() check then also rejects
                // input made only of other whitespace such as tabs, which leaves caml null.
                input = input.TrimEnd(toTrim.ToCharArray());
                if (input.Length > 0)
                {

                    if (input.Trim().Length > 0)
                    {
                        try
                        {

                            var lexer = WFTknizer.fromStringToTextReader(input);


                            // The tokenizer's ParseCAML flag is switched on here and in
                            // GetParameters, but not in EvaluateExp or EvaluateLogicalExp.
                            lexer.ParseCAML = true;
                            // Collects "@" parameter names mapped to a type label while printing.
                            // It is local to this call and is not returned.
                            var pTypes = new Hashtable();
                            var p = new WFParser(lexer, loggerFactory);
                            WFExpression exp = p.Parse("db");
                            caml = "";
                            // printExp threads the growing string through the tree. For an
                            // identifier named [Amount] compared by > to the literal 5, the result
                            // is " JSON_VALUE([Data], '$.[Amount]') >5". Identifiers and operators
                            // add a leading space, but literals are appended with none.
                            caml = printExp(exp, caml, fieldDefs, null, pTypes);


                        }
                        catch (Exception ex)
                        {
                            if (logErrors)
                            {
                                logger.LogError(ex, "Exception thrown while generating CAML");

                            }
                            // Errors are logged when logErrors is set and always rethrown, so
                            // callers never receive partial filter text.
                            throw;
                        }
                    }

                }
            }
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("CAML: {0}", caml);
            }

            logger.LogDebug("Entering GenerateCAML");
            return caml;
        }

        /// <summary>
        /// Returns every string literal that starts with "@", keeping the "@" prefix, in
        /// left-to-right tree order. Duplicates are kept. Blank input gives an empty list, and null
        /// input throws at TrimEnd.
        /// </summary>
        public ArrayList GetParameters(String input)
        {
            logger.LogDebug("Entering");
            string toTrim = " ";
            ArrayList parms = new ArrayList();
            input = input.TrimEnd(toTrim.ToCharArray());
            if (input.Length == 0)
            {
                logger.LogDebug("Input length is 0");
                return parms;
            }

            try
            {
                var lexer = WFTknizer.fromStringToTextReader(input);
                lexer.ParseCAML = true;
                var p = new WFParser(lexer, loggerFactory);
                WFExpression exp = p.Parse("");
                getParm(exp, parms);
                logger.LogDebug("Exiting");

                return parms;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error thrown:" + ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Recursive printer for GenerateFilter. It appends to inStr and returns the extended
        /// string. Binary nodes print the left side, then a space and the OpName token, then the
        /// right side. Identifiers, numeric literals and string literals are the leaves. Unary,
        /// function and assignment nodes hit default and add nothing.
        /// </summary>
        private string printExp(WFExpression exp, string inStr, Hashtable fields, Type fType, Hashtable pTypes)
        {
            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
                logger.LogDebug("inStr: {0}", inStr);
            string strRet = inStr;
            switch (exp.ExpressionType)
            {
                case WFExpressionType.BinaryStatement:
                    {
                        BinaryOperators opr = ((WFBinaryExpression)exp).BinaryOperator;
                        // The type hint is passed unchanged to both operands, so a binary node
                        // never derives a type of its own.
                        Type calcType = fType;

                        strRet = printExp(((WFBinaryExpression)exp).LhsExpression, strRet, fields, calcType, pTypes);
                        strRet = strRet + " " + OpName(opr).ToString();
                        strRet = printExp(((WFBinaryExpression)exp).RhsExpression, strRet, fields, calcType, pTypes);
                        break;

                    }
                case WFExpressionType.IdentifierStatement:
                    var name = ((WFIdentifier)exp).Name;

                    var colName = ((WFIdentifier)exp).Name;
                    // A leading "(" glued to a bracketed name, as in "([Status]", is dropped
                    // before unescaping and emitted again in front of JSON_VALUE below. That
                    // yields " (JSON_VALUE([Data], '$.[Status]')".
                    if (colName.StartsWith("(["))
                    {
                        colName = colName.Substring(1);
                    }
                    // Quotes are doubled so the name stays inside the single-quoted JSON path
                    // literal; a field Cust'Ref becomes Cust''Ref.
                    string fieldName = unescapedFieldName(colName).Replace("'", "''");

                    strRet = name.StartsWith("([") ? strRet + " (JSON_VALUE([Data], '$." + @"[" + fieldName + @"]')"
                                                     : strRet + " JSON_VALUE([Data], '$." + @"[" + fieldName + @"]')";
                    break;

                case WFExpressionType.Literal:
                    var val = ((WFLiteral)exp).Val;
                    var fromType = "Number";


                    // The label computed here depends only on fType and does not change the
                    // appended text, which is the literal's ToString().
                    if (fType != null)
                    {
                        if (fType.Name == "Int32") fromType = "Integer";
                        if (fType.Name == "Single") fromType = "Float";
                        if (fType.Name == "String") fromType = "Text";
                    }
                    strRet += val.ToString();
                    break;

                case WFExpressionType.LiteralString:
                    string val1 = ((WFLiteralString)exp).Val;
                    var fromType1 = "Text";
                    if (fType != null)
                    {
                        if (fType.Name == "DateTime")
                        {
                            fromType1 = "DateTime";
                        }
                        if (fType.Name == "Int32") fromType1 = "Integer";
                        if (fType.Name == "Single") fromType1 = "Float";
                    }
                    // A string literal starting with "@" is a parameter. The "@" is removed, so
                    // "@owner" is emitted as "owner". The name is also recorded in pTypes with its
                    // type label, which defaults to "Text".
                    if (!string.IsNullOrEmpty(val1) && val1.Length > 0 && val1.Substring(0, 1) == "@")
                    {
                        val1 = val1.Substring(1);
                        // The first type label recorded for a parameter name is kept; later
                        // occurrences of the same name do not replace it.
                        if (!pTypes.Contains(val1)) pTypes.Add(val1, fromType1);
                    }
                    else
                    {
                        // Non-parameter text under a DateTime hint is parsed with current-culture
                        // rules and rewritten in the sortable "s" pattern yyyy-MM-ddTHH:mm:ss.
                        // Text that cannot be parsed throws FormatException.
                        if (fType != null && fType.Name == "DateTime")
                        {
                            val1 = DateTime.Parse(val1).ToString("s");
                        }
                    }

                    // In an empty-column mode, an empty literal adds no text and only raises
                    // blnIsEmptyColumn. In every other case the literal text is appended directly
                    // after the operator.
                    if (objEmptyColumnType != EmptyColumnType.None && string.IsNullOrEmpty(val1))
                    {

                        string strEqualOperator = string.Empty;
                        string strISEmptyOperator = string.Empty;

                        if (objEmptyColumnType == EmptyColumnType.Equal)
                        {

                            strEqualOperator = "<Eq>";
                            strISEmptyOperator = "<IsNull>";


                        }
                        else
                        {
                            strEqualOperator = "<Neq>";
                            strISEmptyOperator = "<IsNotNull>";

                        }

                        blnIsEmptyColumn = true;



                    }
                    else
                        strRet += val1.ToString();
                    break;

                default:
                    break;
            }
            logger.LogDebug("Exiting");
            return strRet;
        }
        /// <summary>
        /// Strips one leading and one trailing character when the name starts with "[", so
        /// "[Amount]" becomes "Amount". The last character is removed whether or not it is "]". A
        /// name beginning with "[" must be at least two characters long, or Substring throws.
        /// </summary>
        private string unescapedFieldName(string name)
        {
            logger.LogDebug("Entering");
            string unescapedFieldName = name;

            if (!string.IsNullOrEmpty(unescapedFieldName) && unescapedFieldName.Substring(0, 1) == "[")
            {
                unescapedFieldName = unescapedFieldName.Substring(1, unescapedFieldName.Length - 2);
            }
            logger.LogDebug("Exiting");
            return unescapedFieldName;
        }
        /// <summary>
        /// Walks the tree depth-first, left operand before right, and appends "@"-prefixed string
        /// literals to parms. It descends only through binary nodes, so parameters inside function
        /// arguments, unary operands or assignments are not collected.
        /// </summary>
        private void getParm(WFExpression exp, ArrayList parms)
        {
            logger.LogDebug("Entering");
            switch (exp.ExpressionType)
            {
                case WFExpressionType.BinaryStatement:
                    {
                        BinaryOperators opr = ((WFBinaryExpression)exp).BinaryOperator;

                        getParm(((WFBinaryExpression)exp).LhsExpression, parms);

                        getParm(((WFBinaryExpression)exp).RhsExpression, parms);
                        break;
                    }
                case WFExpressionType.LiteralString:
                    string val1 = ((WFLiteralString)exp).Val;
                    if (!string.IsNullOrEmpty(val1) && val1.Substring(0, 1) == "@")
                        parms.Add(val1);
                    break;
                default:
                    break;
            }
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Maps an operator to the token printExp writes. Like becomes BeginsWith, And and Or are
        /// words, and comparisons become SQL-style symbols such as "&lt;&gt;". Operators not listed
        /// here, such as the arithmetic ones, return an empty string.
        /// </summary>
        public static string OpName(BinaryOperators op)
        {
            string ret = "";
            switch (op)
            {
                case BinaryOperators.Contains:
                    ret = "Contains";
                    break;
                case BinaryOperators.Like:
                    ret = "BeginsWith";
                    break;
                case BinaryOperators.Equal:
                    ret = "=";
                    break;
                case BinaryOperators.NotEqual:
                    ret = "<>";
                    break;
                case BinaryOperators.LessEqual:
                    ret = "<=";
                    break;
                case BinaryOperators.LessThan:
                    ret = "<";
                    break;
                case BinaryOperators.Greater:
                    ret = ">";
                    break;
                case BinaryOperators.GreaterEqual:
                    ret = ">=";
                    break;
                case BinaryOperators.And:
                    ret = "And";
                    break;
                case BinaryOperators.Or:
                    ret = "Or";
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Public entry point for an already-parsed tree. Unlike EvaluateExp, it does no trimming,
        /// no empty-input handling and no catch-and-log.
        /// </summary>
        public object Evaluate(WFExpression exp)
        {
            return EvaluateExpression(exp);
        }


        /// <summary>
        /// Central dispatcher that every recursive evaluation goes through. Each node type goes to
        /// its own evaluator, and any other type throws WFEvaluator.ExpressionTypeError.
        /// </summary>
        private object EvaluateExpression(WFExpression expression)
        {

            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Expression: {0}", expression.ToString());
            }

            object result = null;

            switch (expression.ExpressionType)
            {
                case WFExpressionType.IdentifierStatement:
                    result = EvaluateIdentifier((WFIdentifier)expression);
                    break;
                case WFExpressionType.Literal:
                    result = EvaluateLiteral((WFLiteral)expression);
                    break;
                case WFExpressionType.LiteralString:
                    result = EvaluateLiteralString((WFLiteralString)expression);
                    break;
                case WFExpressionType.AssignmentStatement:
                    result = EvaluateAssignment((WFAssignmentExpression)expression);
                    break;
                case WFExpressionType.UnaryStatement:
                    result = EvaluateUnaryExpression((WFUnaryExpression)expression);
                    break;
                case WFExpressionType.BinaryStatement:
                    result = EvaluateBinaryExpression((WFBinaryExpression)expression);
                    break;
                case WFExpressionType.FunctionStatement:
                    result = EvaluateFunctionCall((WFFunctionCall)expression);
                    break;
                default:
                    var errorMessage = $"The expression type '{expression.ExpressionType.ToString()}' is invalid.";
                    throw new WorkflowException("WFEvaluator.ExpressionTypeError", errorMessage);
            }

            logger.LogDebug("Exiting");
            return result;

        }

        /// <summary>
        /// Stores the right-hand value under the identifier's name and also returns it, so an
        /// assignment can appear inside a larger expression. The left side must be a plain
        /// identifier; anything else throws before the right side is evaluated.
        /// </summary>
        private object EvaluateAssignment(WFAssignmentExpression expression)
        {
            if (!(expression.Variable.ExpressionType == WFExpressionType.IdentifierStatement))
            {
                var errorMessage = "The LHS of an assignment must be a variable.";
                throw new WorkflowException("WFEvaluator.LHSAssignmentError", errorMessage);
            }

            string id = ((WFIdentifier)expression.Variable).Name;
            // The right side is evaluated before the store, so an expression that reads the same
            // name sees the value it had before this assignment.
            object result = EvaluateExpression(expression.Rhs);
            _variables[id] = result;
            return result;




        }

        /// <summary>
        /// Applies +, - or Not to a numeric operand; any non-double operand throws
        /// UnaryOperatorError. Not treats any positive value as true, so Not 2 gives 0, while Not 0
        /// and Not -1 both give 1. This differs from And and Or, which require exactly 1.
        /// </summary>
        private double EvaluateUnaryExpression(WFUnaryExpression expression)
        {
            logger.LogDebug("Entering");
            object result = EvaluateExpression(expression.Exp);
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Op: {0}", expression.UnaryOperator);
                logger.LogDebug("Val Type: {0}, Value: {1}", result.GetType(), result);
            }

            // Check the operands are valid
            if (!(result is double))
            {
                var errorMessage = $"The unary operator '{expression.UnaryOperator.ToString()}' is invalid.";
                throw new WorkflowException("WFEvaluator.UnaryOperatorError", errorMessage);
            }

            double resultD = (double)result;
            double retVal = 0;
            switch (expression.UnaryOperator)
            {
                case UnaryOperators.Plus:
                    retVal = resultD;
                    break;
                case UnaryOperators.Minus:
                    retVal = -resultD;
                    break;
                case UnaryOperators.Not:
                    retVal = (resultD > 0) ? 0 : 1;
                    break;
                default:
                    var errorMessage = $"The unary operator '{expression.UnaryOperator.ToString()}' is invalid.";
                    throw new WorkflowException("WFEvaluator.UnaryOperatorError", errorMessage);
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", retVal);
            }

            logger.LogDebug("Exiting");
            return retVal;


        }

        /// <summary>
        /// True for a double or for a string that double.TryParse accepts under the current
        /// culture. For example, "3.5" is true and "abc" is false. A boxed int is not counted, so
        /// int operands fail the arithmetic and ordering checks that use this method.
        /// </summary>
        private bool isDouble(object value)
        {

            if (value is double)
                return true;
            else if (value is string)
            {
                double dValue;
                return double.TryParse((string)value, out dValue);

            }
            else return false;

        }

        /// <summary>
        /// Companion to isDouble. It returns the double itself or the converted string. For any
        /// other type, including null, or for a string that Convert rejects, it returns NaN, and a
        /// failed conversion is logged rather than thrown.
        /// </summary>
        private double asDouble(object value)
        {

            if (value is double)
                return (double)value;
            else if (value is string)
            {
                try
                {
                    return Convert.ToDouble(value);
                }
                catch (Exception ex)
                {

                    logger.LogError(ex, "Error parsing as double: " + value?.ToString());
                };

            }
            return double.NaN;

        }


        /// <summary>
        /// Both operands are always evaluated before the operator is examined, so And and Or do not
        /// short-circuit. An error on the right side surfaces even when the left side alone would
        /// decide the result.
        /// </summary>
        private object EvaluateBinaryExpression(WFBinaryExpression exp)
        {
            logger.LogDebug("Entering");

            object resultObject = null;
            object lhsVal = EvaluateExpression(exp.LhsExpression);
            object rhsVal = EvaluateExpression(exp.RhsExpression);
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("lhs Type: {0}, Value: {1}", lhsVal.GetType(), lhsVal);
                logger.LogDebug("Op: {0}", exp.BinaryOperator);
                logger.LogDebug("rhs Type: {0}, Value: {1}", rhsVal.GetType(), rhsVal);
            }


            //  Validate the inputs - type checking 
            switch (exp.BinaryOperator)
            {
                case BinaryOperators.Plus:
                    logger.LogDebug("Operator is Plus");
                    // Plus concatenates only when both operands are strings and otherwise adds
                    // numbers. "2" + "3" gives "23", whereas "2" - "3" gives -1 through the
                    // isDouble path. A string mixed with a number throws DataTypeError.
                    if (lhsVal is string && rhsVal is string)
                    {
                        resultObject = (string)lhsVal + (string)rhsVal;
                    }
                    else if ((lhsVal is double || lhsVal is int) && (rhsVal is double || rhsVal is int))
                    {
                        resultObject = Convert.ToDouble(lhsVal) + Convert.ToDouble(rhsVal);
                    }
                    else
                    {
                        var errorMessage = $"The data type '{exp.BinaryOperator.ToString()}' is invalid.";
                        throw new WorkflowException("WFEvaluator.DataTypeError", errorMessage);
                    }
                    break;

                case BinaryOperators.Minus:
                    logger.LogDebug("Operator is Minus");
                    if (isDouble(lhsVal) && isDouble(rhsVal))
                    {
                        resultObject = asDouble(lhsVal) - asDouble(rhsVal);
                    }
                    else
                    {
                        var errorMessage = $"The data type '{exp.BinaryOperator.ToString()}' is invalid.";
                        throw new WorkflowException("WFEvaluator.DataTypeError", errorMessage);
                    }
                    break;

                case BinaryOperators.Times:
                    logger.LogDebug("Operator is Times");
                    if (isDouble(lhsVal) && isDouble(rhsVal))
                    {
                        resultObject = asDouble(lhsVal) * asDouble(rhsVal);
                    }
                    else
                    {
                        var errorMessage = $"The data type '{exp.BinaryOperator.ToString()}' is invalid.";
                        throw new WorkflowException("WFEvaluator.DataTypeError", errorMessage);
                    }
                    break;

                case BinaryOperators.Divide:
                    logger.LogDebug("Operator is Divide");
                    if (isDouble(lhsVal) && isDouble(rhsVal))
                    {
                        // Division follows IEEE rules, so 1 / 0 yields positive infinity and 0 / 0
                        // yields NaN instead of throwing.
                        resultObject = asDouble(lhsVal) / asDouble(rhsVal);
                    }
                    else
                    {
                        var errorMessage = $"The data type '{exp.BinaryOperator.ToString()}' is invalid.";
                        throw new WorkflowException("WFEvaluator.DataTypeError", errorMessage);
                    }
                    break;

                case BinaryOperators.Equal:
                    logger.LogDebug("Operator is Equal");
                    // The numeric test runs before the string test, so two strings that both parse
                    // are compared as numbers. "007" = "7" therefore gives 1, while "abc" = "ABC"
                    // uses ordinal, case-sensitive string equality and gives 0.
                    if (isDouble(lhsVal) && isDouble(rhsVal))
                    {
                        resultObject = asDouble(lhsVal) == asDouble(rhsVal) ? 1d : 0d;
                    }
                    else if (lhsVal is string && rhsVal is string)
                    {
                        resultObject = (string)lhsVal == (string)rhsVal ? 1d : 0d;
                    }
                    else if (lhsVal is DateTime && rhsVal is DateTime)
                    {
                        resultObject = (DateTime)lhsVal == (DateTime)rhsVal ? 1d : 0d;
                    }
                    else
                    {
                        var errorMessage = $"The data type '{exp.BinaryOperator.ToString()}' is invalid.";
                        throw new WorkflowException("WFEvaluator.DataTypeError", errorMessage);
                    }
                    break;

                case BinaryOperators.NotEqual:
                    logger.LogDebug("Operator is Not Equal");
                    if (isDouble(lhsVal) && isDouble(rhsVal))
                    {
                        resultObject = asDouble(lhsVal) != asDouble(rhsVal) ? 1d : 0d;
                    }
                    else if (lhsVal is string && rhsVal is string)
                    {
                        resultObject = (string)lhsVal != (string)rhsVal ? 1d : 0d;
                    }
                    else if (lhsVal is DateTime && rhsVal is DateTime)
                    {
                        resultObject = (DateTime)lhsVal != (DateTime)rhsVal ? 1d : 0d;
                    }
                    else
                    {
                        var errorMessage = $"The data type '{exp.BinaryOperator.ToString()}' is invalid.";
                        throw new WorkflowException("WFEvaluator.DataTypeError", errorMessage);
                    }
                    break;

                case BinaryOperators.Greater:
                    logger.LogDebug("Operator is Greater");
                    // For ordering comparisons, DateTimes are checked first, then numbers or
                    // numeric strings. Plain non-numeric strings cannot be ordered and throw
                    // DataTypeError.
                    if (lhsVal is DateTime && rhsVal is DateTime)
                    {
                        resultObject = (DateTime)lhsVal > (DateTime)rhsVal ? 1d : 0d;
                    }
                    else if (isDouble(lhsVal) && isDouble(rhsVal))
                    {
                        resultObject = asDouble(lhsVal) > asDouble(rhsVal) ? 1d : 0d;
                    }
                    else
                    {
                        var errorMessage = $"The data type '{exp.BinaryOperator.ToString()}' is invalid.";
                        throw new WorkflowException("WFEvaluator.DataTypeError", errorMessage);
                    }
                    break;

                case BinaryOperators.GreaterEqual:
                    logger.LogDebug("Operator is Greater Equal");
                    if (lhsVal is DateTime && rhsVal is DateTime)
                    {
                        resultObject = (DateTime)lhsVal >= (DateTime)rhsVal ? 1d : 0d;
                    }
                    else if (isDouble(lhsVal) && isDouble(rhsVal))
                    {
                        resultObject = asDouble(lhsVal) >= asDouble(rhsVal) ? 1d : 0d;
                    }
                    else
                    {
                        var errorMessage = $"The data type '{exp.BinaryOperator.ToString()}' is invalid.";
                        throw new WorkflowException("WFEvaluator.DataTypeError", errorMessage);
                    }
                    break;

                case BinaryOperators.LessThan:
                    logger.LogDebug("Operator is Less Than");
                    if (lhsVal is DateTime && rhsVal is DateTime)
                    {
                        resultObject = (DateTime)lhsVal < (DateTime)rhsVal ? 1d : 0d;
                    }
                    else if (isDouble(lhsVal) && isDouble(rhsVal))
                    {
                        resultObject = asDouble(lhsVal) < asDouble(rhsVal) ? 1d : 0d;
                    }
                    else
                    {
                        var errorMessage = $"The data type '{exp.BinaryOperator.ToString()}' is invalid.";
                        throw new WorkflowException("WFEvaluator.DataTypeError", errorMessage);
                    }
                    break;

                case BinaryOperators.LessEqual:
                    logger.LogDebug("Operator is Less Equal");
                    if (lhsVal is DateTime && rhsVal is DateTime)
                    {
                        resultObject = (DateTime)lhsVal <= (DateTime)rhsVal ? 1d : 0d;
                    }
                    else if (isDouble(lhsVal) && isDouble(rhsVal))
                    {
                        resultObject = asDouble(lhsVal) <= asDouble(rhsVal) ? 1d : 0d;
                    }
                    else
                    {
                        var errorMessage = $"The data type '{exp.BinaryOperator.ToString()}' is invalid.";
                        throw new WorkflowException("WFEvaluator.DataTypeError", errorMessage);
                    }
                    break;

                case BinaryOperators.And:
                    logger.LogDebug("Operator is And");
                    // Logical operands must be boxed double or int; numeric strings are rejected
                    // here. Only exactly 1 counts as true, so 2 And 1 gives 0.
                    if ((lhsVal is double || lhsVal is int) && (rhsVal is double || rhsVal is int))
                    {
                        resultObject = (Convert.ToDouble(lhsVal) == 1 && Convert.ToDouble(rhsVal) == 1) ? 1d : 0d;
                    }
                    else
                    {
                        var errorMessage = $"The data type '{exp.BinaryOperator.ToString()}' is invalid.";
                        throw new WorkflowException("WFEvaluator.DataTypeError", errorMessage);
                    }
                    break;

                case BinaryOperators.Or:
                    logger.LogDebug("Operator is Or");
                    if ((lhsVal is double || lhsVal is int) && (rhsVal is double || rhsVal is int))
                    {
                        // Or gives 1 as soon as either operand is exactly 1; 0 Or 0.5 gives 0.
                        resultObject = (Convert.ToDouble(lhsVal) == 1 || Convert.ToDouble(rhsVal) == 1) ? 1d : 0d;
                    }
                    else
                    {
                        var errorMessage = $"The data type '{exp.BinaryOperator.ToString()}' is invalid.";
                        throw new WorkflowException("WFEvaluator.DataTypeError", errorMessage);
                    }
                    break;

                default:
                    var errorMessage2 = $"The binary operator '{exp.BinaryOperator.ToString()}' is invalid.";
                    throw new WorkflowException("WFEvaluator.BinaryOperatorError", errorMessage2);
            }


            logger.LogDebug("Return: {0}", resultObject);
            logger.LogDebug("Exiting");
            return resultObject;

        }

        /// <summary>
        /// Numeric literals are always carried as double, which is why truth checks and arithmetic
        /// rely on double.
        /// </summary>
        private double EvaluateLiteral(WFLiteral expression)
        {
            return expression.Val;
        }

        private string EvaluateLiteralString(WFLiteralString expression)
        {
            return expression.Val;
        }

        /// <summary>
        /// Identifiers are looked up through GetVariable, so an unknown or null variable raises
        /// NullVariableError rather than evaluating to null.
        /// </summary>
        private object EvaluateIdentifier(WFIdentifier expression)
        {

            return GetVariable(expression.Name);

        }

        /// <summary>
        /// Gives the disposition text for an assignment. An Approved, Rejected or Completed
        /// assignment with a non-empty Disposition returns that text. Every other case returns the
        /// enum name of Status. A numeric status with no matching enum member comes back as its
        /// digits, for example "99".
        /// </summary>
        private string getStatusText(WF_Assignment assignEntity)
        {
            // Check if the assignment is Approved, Rejected or Closed, but has a Disposition. 
            if (assignEntity.Status == (int)WFAssignmentState.Approved ||
                assignEntity.Status == (int)WFAssignmentState.Rejected ||
                assignEntity.Status == (int)WFAssignmentState.Completed)
            {
                if (assignEntity.Disposition != null && assignEntity.Disposition.Length > 0)
                {
                    return assignEntity.Disposition;
                }
            }

            // Default status if none of the above
            return ((WFAssignmentState)assignEntity.Status).ToString();
        }

        /// <summary>
        /// Runs a built-in function. The name is lower-cased, so NAME and name select the same
        /// case. The argument count is verified before any argument is evaluated. Predicate
        /// functions return 1d or 0d, and unknown names throw UndefinedFunctionError. Arguments
        /// expected to be text are cast with (string), so a numeric argument throws
        /// InvalidCastException.
        /// </summary>
        private object EvaluateFunctionCall(WFFunctionCall expression)
        {
            logger.LogDebug("Entering");
            object retVal = null;
            var lcFunction = expression.FunctionName.ToLower();
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Function: {0}", lcFunction);
            }
            switch (lcFunction)
            {

                case "swimlaneparticipants":
                    {
                        logger.LogDebug("Function name is Swimlane participants");
                        VerifyParameters(expression, 1);
                        string swimlaneName = (string)EvaluateExpression(expression.Arguments[0]);
                        IWFVariables WFVariables = _IWFVariables;
                        // The participant result is returned exactly as the variable source
                        // produces it, with no conversion.
                        retVal = WFVariables.SwimlaneParticipants(swimlaneName);

                        break;
                    }
                case "isassignmentvalid":
                    {
                        logger.LogDebug("Function name is IsAssignmentValid");
                        VerifyParameters(expression, 1);
                        string val = (string)EvaluateExpression(expression.Arguments[0]);
                        IWFVariables WFVariables = _IWFVariables;
                        // Host predicates return bool; mapping them to 1d and 0d lets the result
                        // feed And, Or and EvaluateLogicalExp.
                        if (WFVariables.IsAssignmentValid(val))
                            retVal = 1d;
                        else
                            retVal = 0d;
                        break;
                    }
                case "insitegroup":
                    {
                        logger.LogDebug("Function name is Insitegroup");
                        VerifyParameters(expression, 2);
                        string groupname = (string)EvaluateExpression(expression.Arguments[0]);
                        string username = (string)EvaluateExpression(expression.Arguments[1]);
                        IWFVariables WFVariables = _IWFVariables;
                        if (WFVariables.inRole(groupname, username))
                            retVal = 1d;
                        else
                            retVal = 0d;
                        break;
                    }
                case "approved":
                    {
                        logger.LogDebug("Function name is approved");
                        VerifyParameters(expression, 1);
                        string input = (string)EvaluateExpression(expression.Arguments[0]);
                        IWFVariables WFVariables = _IWFVariables;
                        if (WFVariables.isApproved(input))
                            retVal = 1d;
                        else
                            retVal = 0d;
                        break;
                    }
                case "autoapproved":
                    {
                        logger.LogDebug("Function name is autoapproved");
                        VerifyParameters(expression, 1);
                        string input = (string)EvaluateExpression(expression.Arguments[0]);
                        IWFVariables WFVariables = _IWFVariables;
                        if (WFVariables.isAutoApproved(input))
                            retVal = 1d;
                        else
                            retVal = 0d;
                        break;
                    }
                case "explicitlyapproved":
                    {
                        logger.LogDebug("Function name is explicitly approved");
                        VerifyParameters(expression, 1);
                        string input = (string)EvaluateExpression(expression.Arguments[0]);
                        IWFVariables WFVariables = _IWFVariables;
                        if (WFVariables.isExplicitlyApproved(input))
                            retVal = 1d;
                        else
                            retVal = 0d;
                        break;
                    }
                case "match":
                    {
                        logger.LogDebug("Function name is match");
                        VerifyParameters(expression, 2);
                        string val1 = (string)EvaluateExpression(expression.Arguments[0]);
                        string pattern = (string)EvaluateExpression(expression.Arguments[1]);
                        // Surrounding double-quote characters are trimmed from both the input and
                        // the pattern before either is used.
                        val1 = val1.Trim('"');
                        pattern = pattern.Trim('"');
                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("Input: {0}", val1);
                            logger.LogDebug("Pattern: {0}", pattern);
                        }

                        IWFVariables WFVariables = _IWFVariables;
                        // Each argument may be a variable name. If the variable source returns a
                        // non-empty string for it, that value replaces the argument. For example,
                        // if Dept holds "Finance", match("Dept", "^F") tests "Finance" and gives
                        // 1. Literal text that happens to equal a variable name is replaced too.
                        if ((val1 != null) && (val1.Length > 0))
                        {
                            logger.LogInformation("BRANCH: Input is non-null.");
                            string value = (string)WFVariables.getVariable(val1);
                            if ((value != null) && (value.Length > 0))
                            {
                                logger.LogInformation("BRANCH: Getting variable was successful on input.");
                                val1 = value;
                            }
                        }

                        string pattern_in_variable = (string)WFVariables.getVariable(pattern);
                        if ((pattern_in_variable != null) && (!pattern_in_variable.Length.Equals(0)))
                        {
                            logger.LogInformation("BRANCH: Getting pattern was successful on input.");
                            pattern = pattern_in_variable;
                        }
                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("About to match.  Input: {0}, Pattern: {1}", val1, pattern);
                        }
                        // The pattern is an unanchored .NET regular expression, so any partial
                        // match succeeds unless the pattern itself uses ^ or $.
                        Match m = Regex.Match(val1, pattern);
                        if (m.Success)
                        {
                            logger.LogInformation("BRANCH: Match was successful.");
                            retVal = 1d;
                        }
                        else
                        {
                            logger.LogInformation("BRANCH: Match was NOT successful.");
                            retVal = 0d;
                        }
                        break;
                    }
                case "processinfo":
                    {
                        logger.LogDebug("Function name is process info");
                        VerifyParameters(expression, 1);
                        string input = (string)EvaluateExpression(expression.Arguments[0]);
                        IWFVariables WFVariables = _IWFVariables;
                        string val = null;
                        if (processEntity != null)
                        {
                            if (logger.IsEnabled(LogLevel.Debug))
                            {
                                logger.LogDebug("processinfo: {0}", input);
                            }
                            // Options are matched case-insensitively. Dates are localized with an
                            // empty format string. duedate and completedate call .Value on
                            // nullable dates, so they throw InvalidOperationException while the
                            // date is unset.
                            switch (input.ToLower())
                            {
                                case "name":
                                    val = processEntity.Name;
                                    break;
                                case "description":
                                    // description comes from the process definition model, not the
                                    // process entity, so procDefModel must be set even though only
                                    // processEntity is null-checked.
                                    val = procDefModel.Description;
                                    break;
                                case "startdate":
                                    val = _svDT.GetLocalizedTime(processEntity.CreationDate, "");
                                    break;
                                case "duedate":
                                    val = _svDT.GetLocalizedTime(processEntity.DueDate.Value, "");
                                    break;
                                case "completedate":
                                    val = _svDT.GetLocalizedTime(processEntity.CompletionDate.Value, "");
                                    break;
                                case "status":
                                    // The status number is parsed back into the enum through its
                                    // string form. An undefined value such as 99 parses
                                    // successfully, and its name has no comma, so it throws. A
                                    // flag combination whose name contains a comma is accepted.
                                    WFProcessState status = (WFProcessState)System.Enum.Parse(typeof(WFProcessState), processEntity.Status.ToString());
                                    if (!System.Enum.IsDefined(typeof(WFProcessState), status) && !status.ToString().Contains(","))
                                        throw new WorkflowException("InvalidProcessStatus", "Invalid assignment status: \"" + input + "\"");
                                    val = status.ToString();
                                    break;
                                case "originator":
                                    // Takes the first performer named "originator". If there is
                                    // none, FirstOrDefault returns null and reading FullName
                                    // throws NullReferenceException.
                                    val = processEntity.WFPerformer.Where(x => x.Name == "originator").FirstOrDefault().FullName;
                                    break;
                                default:
                                    string errorMessage = string.Format("The option '{0}' is invalid.", input);
                                    throw new WorkflowException("WFEvaluator.OptionError", errorMessage);
                            }
                        }
                        else
                        {
                            string errorMessage = "The process is null.";
                            throw new WorkflowException("WFEvaluator.NullProcess",
                                errorMessage);
                        }

                        retVal = val;

                        break;
                    }
                case "tonumber":
                    {
                        logger.LogDebug("Function name is tonumber");
                        VerifyParameters(expression, 1);
                        double val = 0;
                        object obj = EvaluateExpression(expression.Arguments[0]);
                        // Numbers of type float, double or int convert directly. A string goes
                        // through asDouble, so "12.5" gives 12.5 and "abc" gives NaN instead of an
                        // error. Other types, such as DateTime, throw NumberConversionError.
                        if (obj is float || obj is double || obj is int)
                        {
                            val = Convert.ToDouble(obj);
                        }
                        else if (obj is string)
                        {
                            val = asDouble(obj);
                        }
                        else
                        {
                            string errorMessage = string.Format("The value '{0}' cannot be converted to a number.",
                                obj.ToString());
                            throw new WorkflowException(" WFEvaluator.NumberConversionError",
                                errorMessage);

                        }
                        retVal = val;

                        break;
                    }
                case "todatetime":
                    {
                        logger.LogDebug("Function name is todatatime");
                        VerifyParameters(expression, 1);
                        DateTime val;
                        object obj = EvaluateExpression(expression.Arguments[0]);
                        if (obj is DateTime)
                        {
                            val = (DateTime)obj;
                        }
                        else if (obj is string)
                        {
                            // DateTime.Parse uses current-culture rules and throws FormatException
                            // for text it cannot read.
                            val = DateTime.Parse((string)obj);
                        }
                        else
                        {
                            string errorMessage = string.Format("The value '{0}' cannot be converted to a date/time.",
                                obj.ToString());
                            throw new WorkflowException("WFEvaluator.DateTimeConversionError",
                                errorMessage);

                        }
                        retVal = val;

                        break;
                    }
                case "tostring":
                    {
                        logger.LogDebug("Function name is tostring");
                        VerifyParameters(expression, 1);
                        string val = null;
                        object obj = EvaluateExpression(expression.Arguments[0]);
                        // Uses the value's own ToString, so the double 1 becomes "1" and a
                        // DateTime is formatted by the current culture. A null argument throws
                        // here.
                        val = obj.ToString();
                        retVal = val;

                        break;
                    }
                case "taskinfo":
                case "activityinfo":
                    {
                        logger.LogDebug("Function name is activity info");
                        VerifyParameters(expression, 2);

                        string activityName = (string)EvaluateExpression(expression.Arguments[0]);
                        string input = (string)EvaluateExpression(expression.Arguments[1]);
                        IWFVariables WFVariables = _IWFVariables;
                        string val = null;

                        if (processEntity != null)
                        {
                            // The activity definition is matched by name, ignoring case.
                            // SingleOrDefault throws if two definitions share a name, and no match
                            // throws InvalidActivityName.
                            WFActivityDefModel activityDefModel = procDefModel.WFActivityDef.Where(x => x.Name.Equals(activityName, StringComparison.InvariantCultureIgnoreCase)).SingleOrDefault();
                            if (activityDefModel == null)
                                throw new WorkflowException("InvalidActivityName", "Invalid activity name: \"" + activityName + "\"");
                            // The assignment is found through the definition's InternalTag, taking
                            // the first match. If no assignment exists yet, only the name,
                            // description and swimlane options succeed, because every other option
                            // dereferences assignEntity.
                            WF_Assignment assignEntity = processEntity.WFAssignment.Where(x => x.InternalTag == activityDefModel.InternalTag).FirstOrDefault();

                            if (logger.IsEnabled(LogLevel.Debug))
                            {
                                logger.LogDebug("activityinfo: {0}", input);
                            }
                            switch (input.ToLower())
                            {
                                case "name":
                                    val = activityDefModel.Name;
                                    break;
                                case "description":
                                    val = activityDefModel.Description;
                                    break;
                                case "startdate":
                                    // Dates are read through .Value, so startdate, duedate and
                                    // completedate throw while the assignment's date is unset.
                                    val = _svDT.GetLocalizedTime(assignEntity.AssignedDate.Value, "");
                                    break;
                                case "duedate":
                                    val = _svDT.GetLocalizedTime(assignEntity.DueDate.Value, "");
                                    break;
                                case "completedate":
                                    val = _svDT.GetLocalizedTime(assignEntity.CompletedDate.Value, "");
                                    break;
                                case "status":
                                    WFAssignmentState status = (WFAssignmentState)System.Enum.Parse(typeof(WFAssignmentState), assignEntity.Status.ToString());
                                    // Same enum round-trip check as processinfo's status. Here the
                                    // error message carries the activity name rather than the
                                    // option.
                                    if (!System.Enum.IsDefined(typeof(WFAssignmentState), status) && !status.ToString().Contains(","))
                                        throw new WorkflowException("InvalidAssignmentStatus", "Invalid assignment status: \"" + activityName + "\"");
                                    val = status.ToString();
                                    break;
                                case "disposition":
                                    // The disposition option returns the recorded Disposition for
                                    // finished assignments; for all others it returns the status
                                    // name.
                                    val = getStatusText(assignEntity);
                                    break;
                                case "note":
                                    val = assignEntity.Note;
                                    break;
                                case "participant":
                                    // The performer is matched on actor, process id and the
                                    // activity's swimlane name. If that fails, it retries with
                                    // OriginalProcId in place of ProcId. A failed second lookup
                                    // leaves performer null, and FullName then throws.
                                    WF_Performer performer = processEntity.WFPerformer.Where(x => x.LookupKey == assignEntity.Actor && x.ProcId == assignEntity.ProcessId && x.PerformerDefName == activityDefModel.Performer).FirstOrDefault();
                                    if (performer == null)
                                        performer = processEntity.WFPerformer.Where(x => x.LookupKey == assignEntity.Actor && x.OriginalProcId == assignEntity.ProcessId && x.PerformerDefName == activityDefModel.Performer).FirstOrDefault();
                                    val = performer.FullName;
                                    break;
                                case "assignee":
                                    // assignee performs the same two-step lookup as participant
                                    // and returns the same FullName.
                                    WF_Performer prmr = processEntity.WFPerformer.Where(x => x.LookupKey == assignEntity.Actor && x.ProcId == assignEntity.ProcessId && x.PerformerDefName == activityDefModel.Performer).FirstOrDefault();
                                    if (prmr == null)
                                        prmr = processEntity.WFPerformer.Where(x => x.LookupKey == assignEntity.Actor && x.OriginalProcId == assignEntity.ProcessId && x.PerformerDefName == activityDefModel.Performer).FirstOrDefault();
                                    val = prmr.FullName;
                                    break;
                                case "swimlane":
                                    val = activityDefModel.Performer;
                                    break;
                                default:
                                    string errorMessage = string.Format("The option '{0}' is invalid.", input);
                                    throw new WorkflowException("WFEvaluator.OptionError", errorMessage);
                            }
                        }
                        else
                        {
                            string errorMessage = "The process is null.";
                            throw new WorkflowException("WFEvaluator.NullProcess",
                                errorMessage);
                        }
                        retVal = val;
                        break;
                    }
                case "date":
                    {
                        logger.LogDebug("Function name is date");
                        VerifyParameters(expression, 1);
                        object val = EvaluateExpression(expression.Arguments[0]);
                        // Offsets the current UTC time by a possibly fractional number of days.
                        // date(0) is now, date(-1) is 24 hours earlier and date(0.5) is 12 hours
                        // later. The DateTime result works with the DateTime branches of the
                        // comparison operators.
                        if (val is double)
                        {
                            DateTime dt = DateTime.UtcNow;
                            dt = dt.AddDays((double)val);
                            retVal = dt;
                        }
                        else
                            throw new WorkflowException("WFEvaluator.DateFunctionParameterError",
                                "The parameter type for the 'date' function is invalid.");
                        break;
                    }
                case "days":
                    {
                        logger.LogDebug("Function name is days");
                       VerifyParameters(expression, 2);
                        object val1 = EvaluateExpression(expression.Arguments[0]);
                        object val2 = EvaluateExpression(expression.Arguments[1]);
                        if (val1 is DateTime && val2 is DateTime)
                        {
                            // Argument order does not matter because of Math.Abs. TimeSpan.Days
                            // truncates, so a 36-hour gap gives 1 and a 23-hour gap gives 0.
                            retVal = Math.Abs((double)((DateTime)val2 - (DateTime)val1).Days);
                        }
                        else
                            throw new WorkflowException("WFEvaluator.DaysFunctionParameterError",
                                "The parameter type for the 'days' function is invalid.");
                        break;
                    }
                case "name":
                    {
                        logger.LogDebug("Function name is name");
                        VerifyParameters(expression, 1);
                        string templateString = (string)EvaluateExpression(expression.Arguments[0]);
                        string tenantID = Convert.ToString(procDefModel.TenantId);
                        string lang = Convert.ToString(procDefModel.Context);
                        // Builds a name from the template through the name service with an empty
                        // document type. rev passes its second argument in that position.
                        var returVal = sVNameGenService.MakeNameFromTemplate(templateString, "", null, 3);
                        retVal = returVal;
                        break;
                    }
                case "rev":
                    {
                        logger.LogDebug("Function name is rev");
                        VerifyParameters(expression, 2);
                        string templateString = (string)EvaluateExpression(expression.Arguments[0]);
                        string docType = (string)EvaluateExpression(expression.Arguments[1]);
                        string tenantID = Convert.ToString(procDefModel.TenantId);
                        string lang = Convert.ToString(procDefModel.Context);
                        // Same name-service call as name, but with the document type taken from
                        // the second argument.
                        var val = sVNameGenService.MakeNameFromTemplate(templateString, docType, null, 3);
                        retVal = val;
                        break;
                    }
                case "approvedvote":
                    {
                        logger.LogDebug("Function name is approvedvote");
                        VerifyParameters(expression, 1);
                        string input = (string)EvaluateExpression(expression.Arguments[0]);
                        IWFVariables WFVariables = _IWFVariables;
                        // Vote counts come back from the variable source already as double, so
                        // they compare directly with numeric literals, for example
                        // approvedvote("Review") >= 2.
                        double val = WFVariables.getApprovedVotes(input);
                        retVal = val;
                        break;
                    }
                case "rejectedvote":
                    {
                        logger.LogDebug("Function name is rejectedvote");
                        VerifyParameters(expression, 1);
                        string input = (string)EvaluateExpression(expression.Arguments[0]);
                        IWFVariables WFVariables = _IWFVariables;
                        double val = WFVariables.getRejectedVotes(input);
                        retVal = val;
                        break;
                    }
                case "rejected":
                    {
                        logger.LogDebug("Function name is rejected");
                        VerifyParameters(expression, 1);
                        string input = (string)EvaluateExpression(expression.Arguments[0]);
                        IWFVariables WFVariables = _IWFVariables;
                        if (WFVariables.isRejected(input))
                            retVal = 1d;
                        else
                            retVal = 0d;
                        break;
                    }
                default:
                    {
                        string errorMessage = string.Format("The function '{0}' is undefined.",
                            expression.FunctionName);
                        throw new WorkflowException("WFEvaluator.UndefinedFunctionError",
                            errorMessage);
                    }
            }


            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", retVal);
            }

            logger.LogDebug("Exiting");
            return retVal;


        }

        /// <summary>
        /// Requires an exact argument count. Too many arguments fail just as too few do, throwing
        /// ParameterCountError before any argument is evaluated.
        /// </summary>
        private void VerifyParameters(WFFunctionCall expression, int parameterCount)
        {

            if (expression.Arguments.Count != parameterCount)
            {
                string errorMessage = string.Format("The function '{0}' expects '{1}' parameters.",
                    expression.FunctionName,
                    parameterCount);
                logger.LogError("The function '{0}' expects '{1}' parameters.");
                throw new WorkflowException("WFEvaluator.ParameterCountError",
                    errorMessage);
            }


        }

        /// <summary>
        /// Returns the last "|"-separated segment in lower case, so "a|b|Cd" gives "cd". Null or
        /// empty input is returned unchanged.
        /// </summary>
        private string ExtractParticipant(string strInput)
        {
            string strOut = strInput;
            if (!string.IsNullOrEmpty(strOut))
            {
                string[] arr = strOut.Split('|');
                strOut = arr[arr.Length - 1].ToLower();
            }
            return strOut;
        }

        /// <summary>
        /// Resolves a variable through the variable source. Every square bracket is stripped first,
        /// wherever it appears, so "[Order Total]" is looked up as "Order Total". A null value
        /// throws WFEvaluator.NullVariableError, so an expression can never see a null variable.
        /// </summary>
        public object GetVariable(String name)
        {
            logger.LogDebug("Entering");
            IWFVariables WFVariables = _IWFVariables;
            string fxname = name.Replace("[", "");
            fxname = fxname.Replace("]", "");
            object retVal = null;
            try
            {
                retVal = WFVariables.getVariable(fxname);
                if (retVal == null)
                {
                    logger.LogWarning("Variable " + name + " = null");
                    string errorMessage = string.Format("The variable '{0}' is null.",
                        name);
                    throw new WorkflowException("WFEvaluator.NullVariableError", errorMessage);
                }
            }
            catch (EvaluatorException ex)
            {
                if (logErrors)
                {
                    logger.LogError(ex, "Evaluator Exception occured");
                }
                throw;
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", retVal);
            }

            logger.LogDebug("Exiting");

            return retVal;
        }

        /// <summary>
        /// Empty-column modes checked by printExp when it meets an empty string literal. None is
        /// the field's initial value.
        /// </summary>
        public enum EmptyColumnType
        {
            None = 0,
            Equal = 1,
            NotEqual = 2,
        }
    }
}
