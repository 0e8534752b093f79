/*
 * Turns condition text into a tree of expression nodes in three stages. Tokenize splits the text
 * into operator and literal tokens, each tagged with its parenthesis depth; BuildLiteralExpression
 * turns every literal into a variable or constant node; BuildSubExpression then repeatedly takes
 * the deepest run of tokens, folds its operators into unary or binary nodes by precedence, and
 * moves the surviving token one level out. All stages share and shrink one token list in place
 * until one expression remains. Both public entry points call ApiAuthorizer before doing any work.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torronix.ApciPlus.Tools;

namespace Torronix.ApciPlus.Architecture.Conditions
{
    public static class ExpressionParser
    {
        public static IBaseExpression ParseExpression(string expression)
        {
            ApiAuthorizer.Authorize(ClassAuthorization.ExpressionParser);
            // Yields null when the root node is not an IBaseExpression.
            return Parse(expression) as IBaseExpression;
        }

        internal static IExpression Parse(string expression)
        {
            List<ExpressionToken> expressions = Tokenize(expression);
            // Literals are converted once, up front, so every operand token already carries a node
            // before any operator is combined.
            foreach (ExpressionToken expressionToken in expressions)
            {
                if (expressionToken.token == Token.Literal)
                {
                    BuildLiteralExpression(expressionToken);
                }
            }

            // Each pass folds one innermost run: for "(1 + 2) * 3" the first pass builds 1 + 2 at
            // depth 1 and lowers it to depth 0, and the second builds the product.
            while (!ExpressionParsed(expressions))
            {
                BuildSubExpression(expressions);
            }

            // An empty or all-space input yields no tokens and parses to a null constant.
            return expressions.Count > 0 ? expressions[0].expression : new PrimitiveExpression(null);
        }

        /// <summary>
        /// Turns a literal token into an Expression token in place. The checks run in order, so a
        /// token starting with a letter or '$' becomes a variable reference unless it is true or
        /// false in any case, new or null.
        /// </summary>
        private static void BuildLiteralExpression(ExpressionToken t)
        {
            t.token = Token.Expression;
            if ((Char.IsLetter(t.value, 0) || ((t.value[0] == '$')))
                && !((t.value.ToLower().Equals("true")) || (t.value.ToLower().Equals("false")) || (t.value.Equals("new")) || (t.value.Equals("null"))))
            {
                t.expression = new VariableExpression(t.value);
            }
            else if (t.value.Equals("new"))
            {

            }
            else if (((t.value[0] == '"') || (t.value[0] == '\'')) && t.value[t.value.Length - 1].Equals(t.value[0]))
            {
                // Quoted text must start and end with the same quote character; the quotes are
                // stripped, so 'abc' and "abc" both give the string abc.
                t.expression = new PrimitiveExpression((t.value.Substring(1, t.value.Length - 2)));
            }
            else if (t.value.Equals("null"))
            {
                t.expression = new PrimitiveExpression((Object)null);
            }
            else if ((t.value.ToLower().Equals("true")) || (t.value.ToLower().Equals("false")))
            {
                // Boolean.Parse ignores case, so TRUE and False parse as well.
                t.expression = new PrimitiveExpression(Boolean.Parse(t.value));
            }
            else
            {
                Int64 intValue = 0;
                // A 0x prefix selects hexadecimal parsing of the digits after it: "0x1F" gives
                // Int64 31 with the hex flag set on the constant.
                bool hex = t.value.StartsWith("0x");
                NumberStyles style = (NumberStyles)(hex ? 0x203 : 0x7);
                // Numbers are tried as Int64 first, then as UInt64 for values above Int64.MaxValue
                // such as 18446744073709551615, then as Double in the current culture's format,
                // e.g. 2.5; text matching none of these becomes a null constant.
                if (Int64.TryParse(hex ? t.value.Trim().Substring(2) : t.value, style, null, out intValue))
                {
                    t.expression = new PrimitiveExpression(intValue, hex);
                }
                else
                {
                    UInt64 uintValue = 0;
                    if (UInt64.TryParse(hex ? t.value.Trim().Substring(2) : t.value, style, null, out uintValue))
                    {
                        t.expression = new PrimitiveExpression(uintValue, hex);
                    }
                    else
                    {
                        Double dblValue = 0;
                        if (Double.TryParse(t.value, out dblValue))
                        {
                            t.expression = new PrimitiveExpression(dblValue);
                        }
                        else
                        {
                            t.expression = new PrimitiveExpression(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the first token with the highest depth and returns the contiguous run at that
        /// depth from there. In "(a + b) * (c + d)" the first call returns only a + b, since the *
        /// at depth 0 separates it from c + d.
        /// </summary>
        private static List<ExpressionToken> GetDeepestSubExpression(List<ExpressionToken> expressions)
        {
            if (expressions.Count == 0)
            {
                return new List<ExpressionToken>();
            }

            int deepest = -1;
            int deepestLocation = -1;
            for (int i = 0; i < expressions.Count; i++)
            {
                if (expressions[i].parenthesisLevel > deepest)
                {
                    deepest = expressions[i].parenthesisLevel;
                    deepestLocation = i;
                }
            }

            List<ExpressionToken> subExpressions = new List<ExpressionToken>();
            while ((deepestLocation < expressions.Count) && (expressions[deepestLocation].parenthesisLevel == deepest))
            {
                subExpressions.Add(expressions[deepestLocation++]);
            }

            return subExpressions;
        }

        /// <summary>
        /// Builds nodes for one deepest run. Operators are first ordered by precedence, highest
        /// first, with ties kept in source order except prefix operators, which go right to left,
        /// so "a - b - c" becomes (a - b) - c.
        /// </summary>
        private static void BuildSubExpression(List<ExpressionToken> expressions)
        {
            List<ExpressionToken> subExpressions = GetDeepestSubExpression(expressions);

            List<ExpressionToken> prioritizedOperators = new List<ExpressionToken>();

            for (int i = 0; i < subExpressions.Count; i++)
            {
                ExpressionToken t = subExpressions[i];

                if ((t.token == Token.Operator) && (!prioritizedOperators.Contains(t)))
                {
                    if (t.value.Equals("+") || (t.value.Equals("-")))
                    {
                        // A + or - at the start of the run or right after another operator is a
                        // sign and gets the prefix precedence 12; elsewhere it is binary with the
                        // table's 10.
                        if ((i == 0) || (subExpressions[i - 1].token == Token.Operator))
                        {
                            t.precedence = 12;
                        }
                        else
                        {
                            t.precedence = primaryPrecedence[Array.IndexOf(operators, t.value)];
                        }
                    }
                    else
                    {
                        t.precedence = primaryPrecedence[Array.IndexOf(operators, t.value)];
                    }


                    // Inserts before the first entry with lower precedence, so binary ties stay left
                    // to right; "a = b + c * d" is ordered *, +, = from the table's 11, 10 and 0.
                    // A prefix operator also goes before earlier prefix operators, so "!!a" folds
                    // the inner one first.
                    int j;
                    for (j = 0; j < prioritizedOperators.Count; j++)
                    {
                        if ((prioritizedOperators[j].precedence < t.precedence) || ((t.precedence == 12) && (prioritizedOperators[j].precedence == 12)))
                        {
                            break;
                        }
                    }

                    if (j >= prioritizedOperators.Count)
                    {
                        prioritizedOperators.Add(t);
                    }
                    else
                    {
                        prioritizedOperators.Insert(j, t);
                    }
                }
            }

            List<ExpressionToken> finishedTokens = new List<ExpressionToken>();
            foreach (ExpressionToken op in prioritizedOperators)
            {
                // The position is looked up again for every operator because consumed operand
                // tokens are removed from the run as nodes are built.
                int location = subExpressions.IndexOf(op);
                // Prefix operators take the token to their right as operand; ~ is the default,
                // while +, - and ! are picked explicitly.
                if (op.precedence == 12)
                {
                    UnaryOperator unaryOp = UnaryOperator.BitwiseComplement;
                    if (op.value.Equals("+"))
                    {
                        unaryOp = UnaryOperator.UnaryPlus;
                    }
                    else if (op.value.Equals("-"))
                    {
                        unaryOp = UnaryOperator.UnaryMinus;
                    }
                    else if (op.value.Equals("!"))
                    {
                        unaryOp = UnaryOperator.BooleanNot;
                    }
                    // The operator token itself becomes the new node, standing in for the operator
                    // and its operand in both lists.
                    op.expression = new UnaryExpression(unaryOp, subExpressions[location + 1].expression);
                    op.token = Token.Expression;
                    finishedTokens.Add(subExpressions[location + 1]);
                }
                else if (op.precedence == 13)
                {
                    // Precedence 13 is used only by new, which also takes its right neighbour as
                    // operand.
                    if (op.value.Equals("new"))
                    {
                        op.expression = new UnaryExpression(UnaryOperator.New, subExpressions[location + 1].expression);
                        op.token = Token.Expression;
                        finishedTokens.Add(subExpressions[location + 1]);
                    }
                }
                else
                {
                    // Binary operators map to binaryOps through their index in operators, take
                    // both neighbours as operands and need a token on their left.
                    BinaryOperator binaryOp = binaryOps[Array.IndexOf(operators, op.value)];
                    if (location > 0)
                    {
                        op.expression = new BinaryExpression(subExpressions[location - 1].expression, binaryOp, subExpressions[location + 1].expression);
                        op.token = Token.Expression;
                        finishedTokens.Add(subExpressions[location - 1]);
                        finishedTokens.Add(subExpressions[location + 1]);
                    }
                    else
                    {
                        throw new Exception("Parse Error! Missing left operand!");
                    }
                }

                // Consumed operand tokens are removed from both the run and the shared list, so
                // later positions and later passes see only the combined node.
                subExpressions.RemoveAll(finishedTokens.Contains);
                expressions.RemoveAll(finishedTokens.Contains);
                finishedTokens.Clear();
            }

            // A run reduced to one token at a depth above zero was a parenthesised group: it is
            // marked as such and moved one level out, so the next pass can join it with the tokens
            // around it.
            if (subExpressions.Count == 1)
            {
                if ((subExpressions[0].expression != null) && (subExpressions[0].parenthesisLevel > 0))
                {
                    ((BaseExpression)subExpressions[0].expression).HasParentheses = true;
                }
                subExpressions[0].parenthesisLevel--;
            }
        }

        private static bool ExpressionParsed(List<ExpressionToken> expressions)
        {
            // Parsing is done when at most one token remains or every token holds a node; operator
            // tokens hold none until they are folded.
            if (expressions.Count < 2)
            {
                return true;
            }

            foreach (ExpressionToken t in expressions)
            {
                if (t.expression == null)
                {
                    return false;
                }
            }

            return true;
        }

        public static List<ExpressionToken> TokenizeExpression(string expression)
        {
            ApiAuthorizer.Authorize(ClassAuthorization.ExpressionParser);
            return Tokenize(expression);
        }

        /// <summary>
        /// Scans left to right, trying operators at each position before anything else; a literal
        /// runs until an operator, a space or a closing parenthesis. level counts grouping
        /// parentheses, while quoteLevel counts parentheses opened inside a literal, so a call such
        /// as Foo(1, 2) stays one literal. new is an operator only as a whole word outside a
        /// literal, so names such as newValue or renew stay literals.
        /// </summary>
        private static List<ExpressionToken> Tokenize(string expression)
        {
            List<ExpressionToken> items = new List<ExpressionToken>();
            Int32 tokenStart = -1;
            Int32 i = 0;
            Int32 level = 0;

            ExpressionToken finishedToken = new ExpressionToken();
            bool inQuote = false;
            Int32 quoteLevel = 0;

            while (i < expression.Length)
            {
                Int32 op = -1;
                for (Int32 j = 0; j < operators.Length; j++)
                {
                    if (expression.Substring(i).StartsWith(operators[j]) && !(operators[j].Equals("new") && ((tokenStart > -1) || ((i + 3 < expression.Length) && (Char.IsLetterOrDigit(expression[i + 3]) || (expression[i + 3] == '_'))))))
                    {
                        op = j;
                        break;
                    }
                }

                // Operator matching is suspended inside quotes and inside a literal's own
                // parentheses.
                if ((op > -1) && (!inQuote) && (quoteLevel == 0))
                {
                    // An operator ends any literal in progress, which gets the current depth.
                    if (tokenStart > -1)
                    {
                        finishedToken.token = Token.Literal;
                        finishedToken.value = expression.Substring(tokenStart, i - tokenStart);
                        finishedToken.parenthesisLevel = level;
                        items.Add(finishedToken);
                        finishedToken = new ExpressionToken();
                        tokenStart = -1;
                        quoteLevel = 0;
                        inQuote = false;
                    }

                    finishedToken.token = Token.Operator;
                    finishedToken.value = operators[op];
                    finishedToken.parenthesisLevel = level;
                    items.Add(finishedToken);
                    i += finishedToken.value.Length;
                    finishedToken = new ExpressionToken();
                }
                else
                {
                    Int32 spaceCount = 0;
                    // Spaces are skipped, and end a literal, only outside quotes and literal
                    // parentheses; inside them they stay part of the literal.
                    while ((i < expression.Length) && (expression[i] == ' ') && (!inQuote) && (quoteLevel == 0))
                    {
                        spaceCount++;
                        i++;
                    }

                    if (spaceCount > 0)
                    {
                        if (tokenStart > -1)
                        {
                            finishedToken.token = Token.Literal;
                            finishedToken.value = expression.Substring(tokenStart, i - spaceCount - tokenStart);
                            finishedToken.parenthesisLevel = level;
                            items.Add(finishedToken);
                            finishedToken = new ExpressionToken();
                            tokenStart = -1;
                            quoteLevel = 0;
                            inQuote = false;
                        }
                    }
                    else if ((expression[i] == '(') && !inQuote)
                    {
                        // A '(' that follows literal text belongs to that literal and raises
                        // quoteLevel; otherwise it opens a group and raises the depth.
                        if (tokenStart > -1)
                        {
                            quoteLevel++;
                            i++;
                        }
                        else
                        {
                            level++;
                            i++;
                        }
                    }
                    else if ((expression[i] == ')') && !inQuote)
                    {
                        // A ')' closes a literal's own parenthesis first; otherwise it ends the
                        // literal and closes a group, and closing more groups than were opened
                        // throws.
                        if ((tokenStart > -1) && (quoteLevel > 0))
                        {
                            quoteLevel--;
                            i++;
                        }
                        else
                        {
                            if (tokenStart > -1)
                            {
                                finishedToken.token = Token.Literal;
                                finishedToken.value = expression.Substring(tokenStart, i - tokenStart);
                                finishedToken.parenthesisLevel = level;
                                items.Add(finishedToken);
                                finishedToken = new ExpressionToken();
                                tokenStart = -1;
                                quoteLevel = 0;
                                inQuote = false;
                            }

                            level--;
                            if (level < 0)
                            {
                                throw new Exception("Parse Error! Too many right parenteses!");
                            }
                            i++;
                        }
                    }
                    else
                    {
                        if ((expression[i] == '\'') || (expression[i] == '\"'))
                        {
                            // A quote toggles quoting only outside literal parentheses, so quotes
                            // inside call arguments are left for the argument parse.
                            if (quoteLevel == 0)
                            {
                                inQuote = !inQuote;
                            }
                        }

                        if (tokenStart == -1)
                        {
                            tokenStart = i;
                        }

                        i++;
                    }
                }
            }

            // A literal that runs to the end of the text is closed here with the final depth.
            if (tokenStart > -1)
            {
                finishedToken.token = Token.Literal;
                finishedToken.value = expression.Substring(tokenStart, i - tokenStart);
                finishedToken.parenthesisLevel = level;
                items.Add(finishedToken);
            }

            // Unclosed groups or literal parentheses make the text invalid and throw.
            if ((level > 0) || (quoteLevel > 0))
            {
                throw new Exception("Parse Error! Too many left parenteses!");
            }

            return items;
        }

        /// <summary>
        /// Order matters because the tokenizer takes the first match: each operator that begins a
        /// longer one, such as "&lt;", "&amp;", "|", "!" and "=", comes after it.
        /// </summary>
        private static string[] operators = { "+", "-", "*", "/", "!=", "~", "&&", "&", "||", "|", "<=", ">=", "<", "=<", ">", "=>", "==", "!", "%", "=", "new" };
        /// <summary>
        /// Parallel to operators; higher numbers bind tighter: * / % 11, + - 10, ordering
        /// comparisons 8, == and != 7, &amp; 6, | 4, &amp;&amp; 3, || 2, = 0, with 12 for prefix
        /// operators and 13 for new.
        /// </summary>
        private static Int32[] primaryPrecedence = { 10, 10, 11, 11, 7, 12, 3, 6, 2, 4, 8, 8, 8, 8, 8, 8, 7, 12, 11, 0, 13 };
        /// <summary>
        /// Parallel to operators by index and read only for binary operators; "=&lt;" and "=&gt;"
        /// map to the same comparisons as "&lt;=" and "&gt;=".
        /// </summary>
        private static BinaryOperator[] binaryOps = { BinaryOperator.Add,
                                               BinaryOperator.Subtract,
                                               BinaryOperator.Multiply,
                                               BinaryOperator.Divide,
                                               BinaryOperator.NotEquals,
                                               BinaryOperator.Add,
                                               BinaryOperator.BooleanAnd,
                                               BinaryOperator.BitwiseAnd,
                                               BinaryOperator.BooleanOr,
                                               BinaryOperator.BitwiseOr,
                                               BinaryOperator.LessThanOrEqual,
                                               BinaryOperator.GreaterThanOrEqual,
                                               BinaryOperator.LessThan,
                                               BinaryOperator.LessThanOrEqual,
                                               BinaryOperator.GreaterThan,
                                               BinaryOperator.GreaterThanOrEqual,
                                               BinaryOperator.Equals,
                                               BinaryOperator.Add,
                                               BinaryOperator.Modulus,
                                               BinaryOperator.Assignment};

        /// <summary>
        /// Operators and literals come from Tokenize; either becomes Expression once a node is
        /// attached.
        /// </summary>
        public enum Token
        {
            Operator,
            Literal,
            Expression
        };

        /// <summary>
        /// Mutable token shared by the tokenizer and the folding passes; its fields are rewritten
        /// in place as tokens become nodes, and precedence is set only while a run is being folded.
        /// </summary>
        public class ExpressionToken
        {
            public string value;
            public Token token;
            public Int32 parenthesisLevel;
            public IExpression expression;
            public Int32 precedence;

            public override string ToString()
            {
                return value + " " + token.ToString() + " (" + parenthesisLevel.ToString() + ") Precedence: " + precedence.ToString();
            }
        }
    }
}
