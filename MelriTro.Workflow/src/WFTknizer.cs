/*
 * Splits a text into tokens for WFParser, producing one token per NextToken call. The constructor
 * reads the whole reader into a char array, and getCurrentCharacter moves through it one character
 * at a time while keeping the line and column counts. Each token's text is the slice from the
 * index where the token started to the current index, and generateToken builds the token from that
 * slice. The ParseCAML flag adds @[...] parameters and the words contains and like as operators.
 * Once the end is reached, the same EOF token is returned on every further call, and WFParser's
 * lookahead depends on that.
 */
using Microsoft.Extensions.Logging;
using System;
using MelriTro.Workflow.Shared.Exceptions;

namespace MelriTro.Workflow
{
    public class WFTknizer
    {
        /// <summary>
        /// A sentinel returned once the data is used up; a literal '\0' in the input is read the
        /// same way and also ends tokenizing.
        /// </summary>
        private const char EOF = '\0';

        /// <summary>
        /// The whole input, read once by the constructor; token text is cut from it by index.
        /// </summary>
        private char[] data;
        /// <summary>
        /// Index of the first character of the token being scanned; generateToken slices from here
        /// up to currentIndex.
        /// </summary>
        private int tokenStartIndex;
        private int tokenLineIndex;
        private int tokenColumnIndex;
        private char currentCharacter;
        /// <summary>
        /// Index of currentCharacter, which equals data.Length once the end has been reached.
        /// </summary>
        private int currentIndex;
        /// <summary>
        /// Line of the scan position, starting at 1 and raised on every '\n'.
        /// </summary>
        private int _lineIndex;
        /// <summary>
        /// Column of the scan position, reset to 0 on '\n' so that the next character gets column
        /// 1.
        /// </summary>
        private int _columnIndex;
        /// <summary>
        /// The token produced last; NextToken checks it for EOF and WS.
        /// </summary>
        private WFTkn token;
        /// <summary>
        /// When set, "@[" starts a parameter and the identifiers contains and like become CONTAINS
        /// and LIKE tokens.
        /// </summary>
        private bool parseCAML = false;

        /// <summary>
        /// Initializes an instance of the WFTknizer class.
        /// </summary>
		public WFTknizer(System.IO.TextReader textReader)
        {
            // Reading everything up front lets the tokenizer peek ahead by index in
            // getNextCharacter.
            this.data = textReader.ReadToEnd().ToCharArray();
            // Starting at -1 lets the call below step onto index 0, which also moves the column
            // from 0 to 1.
            this.currentIndex = -1;
            this.tokenLineIndex = this._lineIndex = 1;
            this.tokenColumnIndex = this._columnIndex = 0;
            // A placeholder so that the EOF check at the top of NextToken has a token to test on
            // the first call.
            this.token = new WFTkn(TokenType.UNKNOWN, 0, 0, string.Empty);

            // Read first char into CurrentCharacter
            this.getCurrentCharacter();
        }

        public bool ParseCAML
        {
            get { return parseCAML; }
            set { parseCAML = value; }
        }

        /// <summary>
        /// Convenience constructor for callers that hold the expression as a string.
        /// </summary>
        public static WFTknizer fromStringToTextReader(string s)
        {
            System.IO.StringReader sr = new System.IO.StringReader(s);
            return new WFTknizer(sr);
        }

        /// <summary>
        /// Peeks without moving: it returns the character skipCharacters positions after the
        /// current one, or EOF when that index is past the end. With currentIndex 1 in "2e-3", skip
        /// 1 gives '-' and skip 2 gives '3'.
        /// </summary>
        protected char getNextCharacter(int skipCharacters)
        {
            char nextCharacter = EOF;

            if (this.currentIndex + skipCharacters + 1 <= this.data.Length)
            {
                nextCharacter = this.data[this.currentIndex + skipCharacters];
            }
            return nextCharacter;
        }

        protected void getCurrentCharacter(int skip = 0)
        {
            // The skip is added first, and the branches below then step one more position.
            this.currentIndex += skip;

            // Normal step: the next character exists, so it is loaded and counted in the column.
            if (this.currentIndex + 1 < this.data.Length)
            {
                this.currentIndex++;
                this._columnIndex++;
                this.currentCharacter = this.data[this.currentIndex];

                // The newline itself is counted on the new line at column 0.
                if (this.currentCharacter == '\n')
                {
                    this._lineIndex++;
                    this._columnIndex = 0;
                }
            }
            else if (this.currentIndex + 1 == this.data.Length)
            {
                this.currentCharacter = EOF;
                this.currentIndex++;
                this._columnIndex++;
            }
            else
            {
                // Already past the end: the position stays put, so extra calls inside ReadString
                // or ReadVar at EOF do no harm.
                currentCharacter = EOF;
            }
        }

        /// <summary>
        /// The method to get the current token.
        /// </summary>
        public WFTkn NextToken()
        {
            // Returning the stored EOF token keeps later calls stable, so callers can read past
            // the end.
            if (this.token.Type == TokenType.EOF)
                return this.token;
            else
            {
                // The token starts where the previous one stopped, so its text and position are
                // taken from here.
                this.tokenStartIndex = this.currentIndex;
                this.tokenLineIndex = this._lineIndex;
                this.tokenColumnIndex = this._columnIndex;

                // Every case leaves through the break after the switch, except whitespace, which
                // uses continue to scan the following token in the same call.
                while (true)
                {
                    switch (this.currentCharacter)
                    {
                        case ',': // Comma
                            this.getCurrentCharacter();
                            this.generateToken(TokenType.COMMA);
                            break;

                        case '=': // EQUAL / Assign
                            this.getCurrentCharacter();
                            // A single '=' is rejected here, so "a = 1" throws and comparisons
                            // must be written "==".
                            if (this.currentCharacter == '=')
                            {
                                this.getCurrentCharacter();
                                this.generateToken(TokenType.EQUAL);
                                break;
                            }
                            else
                            {
                                throw new WorkflowException("WFParser.AssignmentError", "The assignment operator is invalid in this context.");
                            }

                        case '&': // &&
                            this.getCurrentCharacter();
                            if (this.currentCharacter == '&')
                            {
                                this.getCurrentCharacter();
                                this.generateToken(TokenType.AND);
                            }
                            else
                            {
                                // A lone '&' becomes an UNKNOWN token with the text "&", which the
                                // parser does not accept in any position; a lone '|' below works
                                // the same way.
                                this.generateToken(TokenType.UNKNOWN);
                            }
                            break;

                        case '|': // ||
                            this.getCurrentCharacter();
                            if (this.currentCharacter == '|')
                            {
                                this.getCurrentCharacter();
                                this.generateToken(TokenType.OR);
                            }
                            else
                            {
                                this.generateToken(TokenType.UNKNOWN);
                            }
                            break;

                        case '!': // !=
                            this.getCurrentCharacter();
                            if (this.currentCharacter == '=')
                            {
                                this.getCurrentCharacter();
                                this.generateToken(TokenType.NOTEQUAL);
                            }
                            else
                            {
                                // A '!' not followed by '=' is logical negation, so "!=" is always
                                // read as NOTEQUAL and never as NOT followed by '='.
                                this.generateToken(TokenType.NOT);
                            }
                            break;

                        case '+': // Plus
                            this.getCurrentCharacter();
                            this.generateToken(TokenType.PLUS);
                            break;

                        // '-' is always an operator; the parser turns "-5" into a unary minus
                        // applied to the number 5.
                        case '-': // Minus
                            this.getCurrentCharacter();
                            this.generateToken(TokenType.MINUS);
                            break;

                        case '*': // Times
                            this.getCurrentCharacter();
                            this.generateToken(TokenType.TIMES);
                            break;

                        case '/': // Divide
                            this.getCurrentCharacter();
                            this.generateToken(TokenType.DIVIDE);
                            break;

                        case '>': // Greater / GreaterEqual
                            this.getCurrentCharacter();
                            if (this.currentCharacter == '=')
                            {
                                this.getCurrentCharacter();
                                this.generateToken(TokenType.GREATEREQUAL);
                            }
                            else
                            {
                                this.generateToken(TokenType.GREATER);
                            }
                            break;

                        case '<': // Less / LessEqual
                            this.getCurrentCharacter();
                            if (this.currentCharacter == '=')
                            {
                                this.getCurrentCharacter();
                                this.generateToken(TokenType.LESSEQUAL);
                            }
                            else
                            {
                                this.generateToken(TokenType.LESSTHAN);
                            }
                            break;

                        case '(': // Left Parenthesis
                            this.getCurrentCharacter();
                            this.generateToken(TokenType.LPAREN);
                            break;

                        case ')': // Right Parenthesis
                            this.getCurrentCharacter();
                            this.generateToken(TokenType.RPAREN);
                            break;

                        // A number must start with a digit, so ".5" is not a number: '.' goes to
                        // the default case and becomes UNKNOWN.
                        case '0': // Number
                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '5':
                        case '6':
                        case '7':
                        case '8':
                        case '9':
                            this.ReadNumber();
                            break;

                        case '"': // String
                        case '\'':
                            // The quote character is passed on so that the string ends only at the
                            // same kind of quote; "it's" in double quotes is one string.
                            this.ReadString(this.currentCharacter);
                            break;

                        case '@':
                            // By now the scan has moved past '@'. Without ParseCAML, or without a
                            // following '[', the token is just "@", and a following '[' then
                            // starts a bracketed variable on the next call.
                            this.getCurrentCharacter();
                            if (this.currentCharacter == '[' && this.parseCAML)
                            {
                                // The token start is still at '@', so the STRING token's text is
                                // the whole "@[...]" including the closing bracket.
                                this.getCurrentCharacter();
                                this.ReadParm();
                                break;
                            }
                            else
                            {
                                this.generateToken(TokenType.UNKNOWN);
                                break;
                            }

                        case '[':
                            this.getCurrentCharacter();
                            // Bracketed names may contain spaces and punctuation; the VAR text
                            // keeps both brackets, as in "[My Field]".
                            this.ReadVar(true);
                            break;

                        case ' ': // Whitespace
                        case '\t':
                        case '\r':
                        case '\n':
                            this.ReadWhiteSpace();
                            // Moving the start past the whitespace keeps it out of the next
                            // token's text and makes that token's line and column point at its
                            // first real character.
                            this.tokenStartIndex = this.currentIndex;
                            this.tokenLineIndex = this._lineIndex;
                            this.tokenColumnIndex = this._columnIndex;
                            continue;

                        case EOF: // EOF
                            // At the end currentIndex equals tokenStartIndex, so the EOF token's
                            // text is empty.
                            this.generateToken(TokenType.EOF);
                            break;


                        default:
                            // An identifier must start with a letter; a leading '_' or digit does
                            // not start a name.
                            if (char.IsLetter(this.currentCharacter))
                                this.ReadVar(false);
                            else
                            {
                                // Any other character is consumed on its own as an UNKNOWN token,
                                // so the scan always moves forward.
                                this.getCurrentCharacter();
                                this.generateToken(TokenType.UNKNOWN);
                            }
                            break;
                    }
                    break;
                }

                // A WS token is never handed to the caller; the call then moves on to the next
                // real token.
                if (this.token.Type == TokenType.WS)
                    return this.NextToken();
                else
                    return this.token;
            }
        }

        /// <summary>
        /// Reads up to and including the first ']', or stops at the end of input when no ']'
        /// follows, and then makes the text a STRING token.
        /// </summary>
        protected void ReadParm()
        {
            while (true)
            {
                bool finalize = false;

                if (this.currentCharacter != EOF)
                {
                    if (this.currentCharacter == ']')
                        finalize = true;

                    // The ']' is consumed before the loop stops, so it becomes part of the token
                    // text.
                    this.getCurrentCharacter();

                    if (finalize == true)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            this.generateToken(TokenType.STRING);
        }

        /// <summary>
        /// With escape false it reads letters, digits and '_' as an identifier; with escape true it
        /// reads everything up to and including ']', as ReadParm does.
        /// </summary>
        protected void ReadVar(bool escape)
        {
            while (true)
            {
                if (escape == false)
                {
                    if (char.IsLetterOrDigit(this.currentCharacter) || this.currentCharacter == '_')
                        this.getCurrentCharacter();
                    else
                    {
                        break;
                    }
                }
                else
                {
                    bool finalize = false;

                    if (this.currentCharacter != EOF)
                    {
                        if (this.currentCharacter == ']')
                            finalize = true;

                        this.getCurrentCharacter();

                        if (finalize == true)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            this.generateToken(TokenType.VAR);
        }

        protected void ReadString(char quoteChar)
        {
            // Steps past the opening quote so that it is not taken as the closing one.
            this.getCurrentCharacter();
            while (true)
            {
                // There is no escape character; the string ends at the first matching quote or at
                // the end of input.
                if (this.currentCharacter != quoteChar && this.currentCharacter != EOF)
                    this.getCurrentCharacter();
                else
                {
                    break;
                }
            }
            // Steps past the closing quote, so the token text holds both quotes, which the parser
            // later strips.
            this.getCurrentCharacter();
            this.generateToken(TokenType.STRING);
        }

        protected void ReadWhiteSpace()
        {
            while (true)
            {
                // Consumes every character that char.IsWhiteSpace accepts, which covers more than
                // the four characters that start this path in NextToken.
                if (char.IsWhiteSpace(this.currentCharacter))
                    this.getCurrentCharacter();
                else
                {
                    break;
                }
            }
            this.generateToken(TokenType.WS);
        }

        protected void ReadNumber()
        {
            // Only one '.' is allowed, so "1.2.3" ends at the second dot and leaves ".3" for later
            // tokens.
            bool decimalFound = false;
            while (true)
            {
                if (char.IsDigit(this.currentCharacter))
                {
                    this.getCurrentCharacter();
                    continue;
                }
                else if (this.currentCharacter == '.' && decimalFound == false)
                {
                    decimalFound = true;
                    this.getCurrentCharacter();
                    continue;
                }
                else if (this.currentCharacter == 'e' || this.currentCharacter == 'E')
                {
                    // The exponent is taken only if a digit follows, with an optional sign first.
                    // In "2e-3" the step lands past '3', the loop ends at EOF, and the token is
                    // "2e-3". In "2ex" the number ends before 'e', and "ex" becomes an identifier.
                    char nextChar = this.getNextCharacter(1);
                    char nnextChar = this.getNextCharacter(2);
                    // getCurrentCharacter(n) adds n and then steps once more, so it lands just past
                    // the first exponent digit, and the loop checks the character there.
                    if ((nextChar == '-' || nextChar == '+') && char.IsDigit(nnextChar))
                        this.getCurrentCharacter(2);
                    else if (char.IsDigit(nextChar))
                        this.getCurrentCharacter(1);
                    else break;
                    continue;
                }
                else break;
            }
            this.generateToken(TokenType.NUMBER);
        }

        protected void generateToken(TokenType kind)
        {
            // The text is empty when nothing was consumed, which happens only for the EOF token.
            string strValue = this.currentIndex - this.tokenStartIndex > 0 ? new string(this.data, this.tokenStartIndex, this.currentIndex - this.tokenStartIndex) : string.Empty;
            // The comparison ignores case, so true, True and TRUE all become the NUMBER "1", and
            // false becomes "0"; only bare identifiers can match, because quoted or bracketed text
            // keeps its delimiters.
            if (strValue.ToLower() == "true")
            {
                this.token = new WFTkn(TokenType.NUMBER, this.tokenLineIndex, this.tokenColumnIndex, "1");
            }
            else if (strValue.ToLower() == "false")
            {
                this.token = new WFTkn(TokenType.NUMBER, this.tokenLineIndex, this.tokenColumnIndex, "0");
            }
            else if (strValue.ToLower() == "contains" && kind == TokenType.VAR && this.parseCAML)
            {
                this.token = new WFTkn(TokenType.CONTAINS, this.tokenLineIndex, this.tokenColumnIndex, strValue);
            }
            else if (strValue.ToLower() == "like" && kind == TokenType.VAR && this.parseCAML)
            {
                this.token = new WFTkn(TokenType.LIKE, this.tokenLineIndex, this.tokenColumnIndex, strValue);
            }
            else
            {
                // The token keeps the line and column where it started, not where the scan
                // stopped.
                this.token = new WFTkn(kind, this.tokenLineIndex, this.tokenColumnIndex, strValue);
            }
        }
    }
}
