/*
 * Builds a WFExpression tree from the tokens of a WFTknizer by recursive descent, with one method
 * per precedence level, from loosest to tightest: assignment, && and || together, the relational
 * operators, + and -, * and /, unary operators, and primary terms. Each level calls the next
 * tighter level for its operands and loops while it sees one of its own operators, so every binary
 * level is left-associative and only assignment is right-associative. All methods share one
 * three-token window that only ReadNextToken moves, and each returns with _token on the first
 * token it did not consume. Parse is the entry point because it loads the first token before any
 * rule runs.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using MelriTro.DAL;
using MelriTro.SVRemotable;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;

namespace MelriTro.Workflow
{
    /// <summary>
    /// After Parse the tokenizer yields only EOF, so a second Parse on the same instance reaches
    /// the unexpected-token error in PrimaryExpression.
    /// </summary>
    public class WFParser
    {
        /// <summary>
        /// The token the grammar rules are currently examining.
        /// </summary>
        private WFTkn _token;
        /// <summary>
        /// The token consumed just before _token; the "db" mode reads it to attach an opening
        /// parenthesis to a variable name.
        /// </summary>
        private WFTkn _prevToken;
        /// <summary>
        /// One token of lookahead, filled on every ReadNextToken, which the "db" mode reads to see
        /// whether a closing parenthesis follows a literal.
        /// </summary>
        private WFTkn _nextToken;
        private WFTknizer _tokenizer;
        /// <summary>
        /// The type passed to Parse; only the value "db" changes the output, by copying parenthesis
        /// and quote text into literals and identifiers.
        /// </summary>
        private string _inputType;
        private ILogger<WFParser> logger = null;
        private ILoggerFactory loggerFactory = null;

        /// <summary>
        /// The tokenizer is only read from, one token at a time, as the grammar rules ask for
        /// tokens.
        /// </summary>
        public WFParser(WFTknizer tknizer, ILoggerFactory loggerFactory)
        {
            _tokenizer = tknizer;
            this.loggerFactory = loggerFactory;
            this.logger = new Logger<WFParser>(loggerFactory);
        }

        /// <summary>
        /// To read the next token.
        /// </summary>
        protected bool ReadNextToken(TokenType kind = TokenType.UNKNOWN)
        {
            logger.LogDebug("Entering");
            // The check applies to the token being consumed, not to the new one, so
            // ReadNextToken(TokenType.RPAREN) means "the current token must be ')', then step past
            // it". UNKNOWN disables the check, and the null test lets the very first call pass.
            if (_token != null && _token.Type != kind && kind != TokenType.UNKNOWN)
            {
                string errMsg = string.Format("The token type '{0}' for the token '{1}' was unexpected. The expected token type was '{2}'.",
                    _token.Type.ToString(), _token.TokenString.ToString(), kind.ToString());
                logger.LogError(errMsg);
                throw new WorkflowException("WFParser.UnexpectedTokenError", errMsg);
            }

            // Normal case: the window slides by one, so the old current token becomes the previous
            // one and the lookahead becomes current.
            if (_nextToken != null)
            {
                _prevToken = _token;
                _token = _nextToken;
            }
            else
            {
                // First call only: the window is empty, so the current token is pulled directly,
                // and _prevToken is set to that same token so it is never null.
                _token = _tokenizer.NextToken();
                _prevToken = _token;
            }
            // At the end of input the tokenizer keeps returning its EOF token, so refilling the
            // lookahead past the end is harmless.
            _nextToken = _tokenizer.NextToken();

            logger.LogDebug("Exiting");
            // The grammar rules here ignore this result and test _token.Type themselves.
            return (_token.Type != TokenType.EOF);
        }

        /// <summary>
        /// The only public parse method.
        /// </summary>
        public WFExpression Parse(string type = "")
        {
            logger.LogDebug("Entering");
            _inputType = type;
            // Loads _token and _nextToken before any rule looks at them.
            ReadNextToken(TokenType.UNKNOWN);
            WFExpression expression = AssignmentExpression();
            // Requires the whole input to be consumed, so "1 2" fails here: after the literal 1,
            // the current token is the NUMBER 2 rather than EOF.
            ReadNextToken(TokenType.EOF);

            logger.LogDebug("Exiting");
            return expression;
        }

        private WFExpression AssignmentExpression()
        {
            logger.LogDebug("Entering");
            WFExpression expression = LogicalExpression();
            // Recursing on the right makes "a = b = c" parse as a = (b = c).
            if (_token.Type == TokenType.ASSIGN)
            {
                ReadNextToken(TokenType.UNKNOWN);
                WFExpression right = AssignmentExpression();
                // The node takes its position from the left-hand side.
                expression = new WFAssignmentExpression(expression.LineIndex, expression.ColumnIndex, expression, right);
            }
            logger.LogDebug("Exiting");
            return expression;
        }

        private WFExpression LogicalExpression()
        {
            logger.LogDebug("Entering");
            WFExpression binaryExpression = RelationExpression();
            // && and || share one precedence level, so "a || b && c" becomes (a || b) && c.
            while (_token.Type == TokenType.AND || _token.Type == TokenType.OR)
            {
                // The initial value is always replaced, because the loop condition only admits the
                // two cases in the switch.
                BinaryOperators binaryOperator = BinaryOperators.Plus;
                switch (_token.Type)
                {
                    case TokenType.AND:
                        binaryOperator = BinaryOperators.And;
                        break;
                    case TokenType.OR:
                        binaryOperator = BinaryOperators.Or;
                        break;
                }
                ReadNextToken(TokenType.UNKNOWN);
                WFExpression right = RelationExpression();
                // Each new node wraps the tree built so far as its left side and takes that side's
                // line and column.
                binaryExpression = new WFBinaryExpression(binaryExpression.LineIndex, binaryExpression.ColumnIndex,
                    binaryExpression, binaryOperator, right);
            }
            logger.LogDebug("Exiting");
            return binaryExpression;
        }

        private WFExpression RelationExpression()
        {

            logger.LogDebug("Entering");
            WFExpression expression = AddExpression();
            // Relational operators also chain from the left, so "1 < 2 == 1" becomes (1 < 2) == 1.
            // The tokenizer produces CONTAINS and LIKE only when its ParseCAML flag is set.
            while (_token.Type == TokenType.LESSEQUAL || _token.Type == TokenType.LESSTHAN ||
                _token.Type == TokenType.GREATER || _token.Type == TokenType.GREATEREQUAL ||
                _token.Type == TokenType.EQUAL || _token.Type == TokenType.NOTEQUAL || _token.Type == TokenType.CONTAINS
                || _token.Type == TokenType.LIKE)
            {
                // This placeholder is always overwritten, because the while condition admits only
                // the switch cases.
                BinaryOperators binaryOperator = BinaryOperators.Plus;
                switch (_token.Type)
                {
                    case TokenType.LESSEQUAL:
                        binaryOperator = BinaryOperators.LessEqual;
                        break;
                    case TokenType.LESSTHAN:
                        binaryOperator = BinaryOperators.LessThan;
                        break;
                    case TokenType.GREATER:
                        binaryOperator = BinaryOperators.Greater;
                        break;
                    case TokenType.GREATEREQUAL:
                        binaryOperator = BinaryOperators.GreaterEqual;
                        break;
                    case TokenType.EQUAL:
                        binaryOperator = BinaryOperators.Equal;
                        break;
                    case TokenType.NOTEQUAL:
                        binaryOperator = BinaryOperators.NotEqual;
                        break;
                    case TokenType.CONTAINS:
                        binaryOperator = BinaryOperators.Contains;
                        break;
                    case TokenType.LIKE:
                        binaryOperator = BinaryOperators.Like;
                        break;
                }

                ReadNextToken(TokenType.UNKNOWN);
                WFExpression right = AddExpression();

                expression = new WFBinaryExpression(expression.LineIndex, expression.ColumnIndex,
                    expression, binaryOperator, right);
            }
            logger.LogDebug("Exiting");
            return expression;
        }
        private WFExpression AddExpression()
        {
            logger.LogDebug("Entering");
            WFExpression expression = TimesExpression();

            // Operands come from TimesExpression, so "1 + 2 * 3" groups as 1 + (2 * 3), and "8 - 2
            // - 1" groups as (8 - 2) - 1, which is 5.
            while (_token.Type == TokenType.PLUS || _token.Type == TokenType.MINUS)
            {
                BinaryOperators binaryOperator = (_token.Type == TokenType.PLUS) ? BinaryOperators.Plus : BinaryOperators.Minus;
                ReadNextToken(TokenType.UNKNOWN);
                WFExpression right = TimesExpression();

                expression = new WFBinaryExpression(expression.LineIndex, expression.ColumnIndex,
                    expression, binaryOperator, right);
            }
            logger.LogDebug("Exiting");
            return expression;
        }

        private WFExpression TimesExpression()
        {
            logger.LogDebug("Entering");
            WFExpression expression = UnaryExpression();

            // Operands come from UnaryExpression, so "-a * b" groups as (-a) * b.
            while (_token.Type == TokenType.TIMES || _token.Type == TokenType.DIVIDE)
            {
                BinaryOperators binaryOperator = (_token.Type == TokenType.TIMES) ? BinaryOperators.Times : BinaryOperators.Divide;
                ReadNextToken(TokenType.UNKNOWN);
                WFExpression right = UnaryExpression();

                expression = new WFBinaryExpression(expression.LineIndex, expression.ColumnIndex,
                    expression, binaryOperator, right);
            }
            logger.LogDebug("Exiting");
            return expression;
        }

        private WFExpression UnaryExpression()
        {
            logger.LogDebug("Entering");
            WFExpression expression = null;

            if (_token.Type == TokenType.PLUS || _token.Type == TokenType.MINUS || _token.Type == TokenType.NOT)
            {
                // The position is saved before the operator token is consumed, so the node points
                // at the operator and not at its operand.
                int lineIndex = _token.LineIndex;
                int columnIndex = _token.ColumnIndex;
                // MINUS and NOT both start as Minus here, and the next check corrects NOT.
                UnaryOperators unaryOperator = (_token.Type == TokenType.PLUS) ? UnaryOperators.Plus : UnaryOperators.Minus;

                if (_token.Type == TokenType.NOT)
                {
                    unaryOperator = UnaryOperators.Not;
                }
                ReadNextToken(TokenType.UNKNOWN);

                // The recursion allows stacked operators such as "!!x" or "- -1"; each becomes its
                // own unary node.
                WFExpression right = UnaryExpression();
                expression = new WFUnaryExpression(lineIndex, columnIndex, unaryOperator, right);
            }
            else
            {
                expression = PrimaryExpression();
            }
            logger.LogDebug("Exiting");
            return expression;
        }

        private WFExpression PrimaryExpression()
        {
            logger.LogDebug("Entering");
            WFExpression expression = null;
            double l = 0.0;

            switch (_token.Type)
            {
                case TokenType.NUMBER:
                    // The invariant culture makes "1.5" parse as 1.5 on every machine. The
                    // tokenizer has already turned the words true and false into the number tokens
                    // "1" and "0".
                    l = double.Parse(_token.TokenString, System.Globalization.CultureInfo.InvariantCulture);

                    // In "db" mode a number directly before ')' becomes string text with the
                    // parenthesis appended. For "(x == 5)" the literal is "5)". The RPAREN token
                    // itself is not consumed here, so the enclosing rule still reads it.
                    if ((_nextToken.Type == TokenType.RPAREN) && (_inputType == "db"))
                    {
                        string literalString = Convert.ToString(l) + _nextToken.TokenString;
                        expression = new WFLiteralString(_token.LineIndex, _token.ColumnIndex, literalString);
                    }
                    else
                    {
                        expression = new WFLiteral(_token.LineIndex, _token.ColumnIndex, l);
                    }

                    ReadNextToken(TokenType.UNKNOWN);
                    break;

                case TokenType.STRING:
                    String strValue = null;

                    // Quoted token text still carries both delimiters, which are cut off here; for
                    // "'abc'" the result is abc. Text from an @[...] parameter starts with '@' and
                    // is kept whole.
                    if (_token.TokenString.Substring(0, 1) == "\"" || _token.TokenString.Substring(0, 1) == "'")
                        strValue = _token.TokenString.Substring(1, _token.TokenString.Length - 2);
                    else
                        strValue = _token.TokenString;
                    if (_inputType == "db")
                    {
                        // Embedded single quotes are doubled and the value is wrapped in single
                        // quotes, so O'Brien becomes 'O''Brien'.
                        strValue = "'" + strValue.Replace("'", "''") + "'";

                        if (_nextToken.Type == TokenType.RPAREN)
                            strValue += _nextToken.TokenString;
                    }
                    expression = new WFLiteralString(_token.LineIndex, _token.ColumnIndex, strValue);
                    ReadNextToken(TokenType.UNKNOWN);
                    break;

                case TokenType.VAR:
                    string varName = _token.TokenString;

                    // _prevToken is the token just consumed, so in "db" mode "(x" yields the
                    // identifier name "(x". Together with the "5)" rule above, the parentheses of
                    // the source end up in the text of the operands.
                    if ((_prevToken.Type == TokenType.LPAREN) && (_inputType == "db"))
                        varName = _prevToken.TokenString + varName;

                    expression = new WFIdentifier(varName, _token.LineIndex, _token.ColumnIndex);
                    ReadNextToken(TokenType.UNKNOWN);

                    // An identifier directly followed by '(' is a function call. The identifier
                    // node built above is replaced by a call node with the same name and position.
                    if (_token.Type == TokenType.LPAREN)
                    {
                        ReadNextToken(TokenType.UNKNOWN);
                        // On return _token is the closing ')', which the next line requires and
                        // consumes.
                        WFExpressionCollection args = ReadExpressionList();
                        ReadNextToken(TokenType.RPAREN);
                        expression = new WFFunctionCall(expression.LineIndex, expression.ColumnIndex, ((WFIdentifier)expression).Name, args);
                    }
                    break;

                // Parentheses restart at the loosest level, so "(1 + 2) * 3" groups the sum first.
                case TokenType.LPAREN:
                    ReadNextToken(TokenType.UNKNOWN);
                    expression = AssignmentExpression();
                    ReadNextToken(TokenType.RPAREN);
                    break;

                // Reached when an operand is expected but missing or invalid, as in "1 +" (EOF),
                // ")" or a lone "&" that the tokenizer returned as UNKNOWN.
                default:
                    string errMsg = string.Format("The token type '{0}' for the token '{1}' was unexpected.",
                                _token.Type.ToString(), _token.TokenString);
                    logger.LogError(errMsg);
                    throw new WorkflowException("WFParser.UnexpectedTokenError2", errMsg);
            }
            logger.LogDebug("Exiting");
            return expression;
        }
        private WFExpressionCollection ReadExpressionList()
        {
            logger.LogDebug("Entering");
            WFExpressionCollection col = new WFExpressionCollection();

            // "f()" yields an empty collection because the first token is already ')'. If the
            // input ends first, the EOF token makes AssignmentExpression throw, so the loop cannot
            // run forever.
            while (_token.Type != TokenType.RPAREN)
            {
                if (col.Count > 0)
                {
                    // Every argument after the first needs a comma before it, so "f(1 2)" throws
                    // here because the current token is the NUMBER 2.
                    ReadNextToken(TokenType.COMMA);
                }
                // Each argument may be a full expression, including nested calls such as f(g(1),
                // 2).
                WFExpression expression = AssignmentExpression();
                col.Add(expression);
            }
            logger.LogDebug("Exiting");
            return col;
        }

    }
}
