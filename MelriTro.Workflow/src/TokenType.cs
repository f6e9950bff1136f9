/*
 * Lists the token kinds for expression text: literals, variables, whitespace, operators,
 * parentheses, assignment and comma, plus EOF and UNKNOWN.
 */
namespace MelriTro.Workflow
{
    /// <summary>
    /// Token types
    /// </summary>
    public enum TokenType
    {
        EOF,
        NUMBER,
        VAR,
        WS,
        STRING,
        PLUS,
        MINUS,
        TIMES,
        DIVIDE,
        LPAREN,
        RPAREN,
        ASSIGN,
        GREATER,
        LESSTHAN,
        EQUAL,
        NOTEQUAL,
        GREATEREQUAL,
        LESSEQUAL,
        AND,
        OR,
        NOT,
        COMMA,
        CONTAINS,
        LIKE,
        UNKNOWN
    };
}
