/*
 * Combines two operand expressions with one arithmetic, bitwise, logical, comparison or assignment
 * operator. Evaluate evaluates both operands, left then right and without short-circuiting, then
 * chooses a rule by the left operand's runtime type; the right operand is converted to match, and
 * numeric results are converted back to the left operand's type. Assignment writes into the
 * evaluation context, adding a variable when it cannot set one. Exceptions become null unless
 * ExportError is set, in which case they propagate.
 */
using System;

namespace Torronix.ApciPlus.Architecture.Conditions {
    [System.Serializable]
    internal sealed class BinaryExpression : BaseExpression, IBinaryExpression
    {
        /// <summary>
        /// Yields null when the stored operand does not also implement IBaseExpression; Operand2
        /// behaves the same.
        /// </summary>
        public IBaseExpression Operand1
        {
            get { return this.operand1 as IBaseExpression; }
        }

        public IBaseExpression Operand2
        {
            get { return this.operand2 as IBaseExpression; }
        }

        public BinaryOperator Op
        {
            get { return this.op; }
        }

        public BinaryExpression(IExpression operand1, BinaryOperator op, IExpression operand2)
        {
            this.operand1 = operand1;
            this.op = op;
            this.operand2 = operand2;
        }

        public override object Evaluate(IEvaluationContext context)
        {
            try
            {
                // Both sides are evaluated before the operator is looked at, so side effects in
                // the right operand, such as a nested assignment, happen even for && and ||.
                object operand1 = this.operand1.Evaluate(context, this.exportError);
                object operand2 = this.operand2.Evaluate(context, this.exportError);
                object value = null;

                // With a null on either side, == and != compare the boxed values by reference,
                // which for == is true only when both are null.
                if (this.op == BinaryOperator.Equals)
                {
                    if ((operand1 == null) || (operand2 == null))
                    {
                        return operand1 == operand2;
                    }
                }

                if (this.op == BinaryOperator.NotEquals)
                {
                    if ((operand1 == null) || (operand2 == null))
                    {
                        return operand1 != operand2;
                    }
                }

                // Past the equality cases, a null right operand, or a null left operand for
                // anything but assignment, yields null. Assignment allows a null left value
                // because it only uses the left node's name.
                if (((this.op != BinaryOperator.Assignment) && (operand1 == null)) || (operand2 == null))
                {
                    return null;
                }

                switch (this.op)
                {
                    case BinaryOperator.Add:
                        // Char plus Char follows C# promotion and gives an Int32 sum of the
                        // character codes, e.g. 'A' + 'B' gives 131.
                        if (operand1 is Char)
                        {
                            value = (Char)operand1 + (Char)operand2;
                        }
                        else if (operand1 is DateTime)
                        {
                            // A DateTime accepts a TimeSpan or an Int64 tick count on the right;
                            // any other right operand leaves the result null.
                            if (operand2 is TimeSpan)
                            {
                                value = ((DateTime)operand1).Add((TimeSpan)operand2);
                            }
                            else if (operand2 is Int64)
                            {
                                value = ((DateTime)operand1).AddTicks((Int64)operand2);
                            }
                        }
                        else if (IsFloatingPoint(operand1))
                        {
                            // The Double sum is converted back to the left type: Single 1.5 +
                            // Int64 2 gives Double 3.5 and then Single 3.5.
                            value = Convert.ChangeType(Convert.ToDouble(operand1) + Convert.ToDouble(operand2), operand1.GetType());
                        }
                        else if (operand1 is String)
                        {
                            // Concatenation applies only when the left side is a string: 'Total: '
                            // + 5 gives "Total: 5", while 5 + 'x' reaches the integer branch,
                            // where Convert.ToInt64 throws on the text.
                            value = operand1.ToString() + operand2.ToString();
                        }
                        else if (IsInteger(operand1))
                        {
                            // Integer sums are done in Int64 and converted back, so the left type
                            // decides: Int32 7 + Int64 5 gives Int32 12, and a sum outside Int32's
                            // range makes Convert.ChangeType throw OverflowException.
                            value = Convert.ChangeType(Convert.ToInt64(operand1) + Convert.ToInt64(operand2), operand1.GetType());
                        }
                        break;

                    case BinaryOperator.BitwiseAnd:
                        // Bitwise operators handle only integer left operands; any other type
                        // gives null.
                        if (IsInteger(operand1))
                        {
                            value = Convert.ChangeType(Convert.ToInt64(operand1) & Convert.ToInt64(operand2), operand1.GetType());
                        }
                        break;

                    case BinaryOperator.BitwiseOr:
                        if (IsInteger(operand1))
                        {
                            value = Convert.ChangeType(Convert.ToInt64(operand1) | Convert.ToInt64(operand2), operand1.GetType());
                        }
                        break;

                    case BinaryOperator.BooleanAnd:
                        // Both sides are already evaluated, so && and || only combine the values;
                        // the right side goes through Convert.ToBoolean, which turns a nonzero
                        // number into true.
                        if (operand1 is Boolean)
                        {
                            value = Convert.ToBoolean(operand1) && Convert.ToBoolean(operand2);
                        }
                        break;

                    case BinaryOperator.BooleanOr:
                        if (operand1 is Boolean)
                        {
                            value = Convert.ToBoolean(operand1) || Convert.ToBoolean(operand2);
                        }
                        break;

                    case BinaryOperator.Divide:
                        // Division follows the left type: Int32 7 / Double 2.0 turns the right
                        // side into 2 and gives Int32 3, while Double 7 / Int32 2 gives 3.5.
                        // Integer division by zero throws and is handled by the catch.
                        if (IsFloatingPoint(operand1))
                        {
                            value = Convert.ChangeType(Convert.ToDouble(operand1) / Convert.ToDouble(operand2), operand1.GetType());
                        }
                        else if (IsInteger(operand1))
                        {
                            value = Convert.ChangeType(Convert.ToInt64(operand1) / Convert.ToInt64(operand2), operand1.GetType());
                        }
                        break;

                    case BinaryOperator.GreaterThan:
                        // Ordering comparisons convert the right side to the left side's type
                        // first, so Int32 5 > '3' compares 5 with 3 and yields true; a left
                        // operand that is not IComparable gives null.
                        if (operand1 is IComparable)
                        {
                            value = ((IComparable)operand1).CompareTo(Convert.ChangeType(operand2, operand1.GetType())) > 0;
                        }
                        break;

                    case BinaryOperator.GreaterThanOrEqual:
                        if (operand1 is IComparable)
                        {
                            value = ((IComparable)operand1).CompareTo(Convert.ChangeType(operand2, operand1.GetType())) >= 0;
                        }
                        break;

                    case BinaryOperator.Equals:
                        // Numbers, Booleans, chars and decimals compare through CompareTo after
                        // conversion, so Int32 1 == Int64 1 is true. A string compares
                        // case-sensitively with the right side's text, so '5' == 5 is true; other
                        // types use Equals.
                        if (IsFloatingPoint(operand1) || IsInteger(operand1) || (operand1 is Boolean) || (operand1 is Char) || (operand1 is Decimal))
                        {
                            value = ((IComparable)operand1).CompareTo(Convert.ChangeType(operand2, operand1.GetType())) == 0;
                        }
                        else if (operand1 is String)
                        {
                            value = ((String)operand1).Equals(operand2.ToString());
                        }
                        else
                        {
                            value = operand1.Equals(operand2);
                        }
                        break;

                    case BinaryOperator.NotEquals:
                        // Applies the same three rules as == with the outcome negated.
                        if (IsFloatingPoint(operand1) || IsInteger(operand1) || (operand1 is Boolean) || (operand1 is Char) || (operand1 is Decimal))
                        {
                            value = ((IComparable)operand1).CompareTo(Convert.ChangeType(operand2, operand1.GetType())) != 0;
                        }
                        else if (operand1 is String)
                        {
                            value = !((String)operand1).Equals(operand2.ToString());
                        }
                        else
                        {
                            value = !operand1.Equals(operand2);
                        }
                        break;

                    case BinaryOperator.LessThan:
                        if (operand1 is IComparable)
                        {
                            value = ((IComparable)operand1).CompareTo(Convert.ChangeType(operand2, operand1.GetType())) < 0;
                        }
                        break;

                    case BinaryOperator.LessThanOrEqual:
                        if (operand1 is IComparable)
                        {
                            value = ((IComparable)operand1).CompareTo(Convert.ChangeType(operand2, operand1.GetType())) <= 0;
                        }
                        break;

                    case BinaryOperator.Modulus:
                        // Modulus handles only integer left operands; a floating left operand
                        // gives null.
                        if (IsInteger(operand1))
                        {
                            value = Convert.ChangeType(Convert.ToInt64(operand1) % Convert.ToInt64(operand2), operand1.GetType());
                        }
                        break;

                    case BinaryOperator.Multiply:
                        // Products follow the left type as well, so Int16 300 * 300 gives 90000,
                        // which does not fit Int16 and makes the conversion throw.
                        if (IsFloatingPoint(operand1))
                        {
                            value = Convert.ChangeType(Convert.ToDouble(operand1) * Convert.ToDouble(operand2), operand1.GetType());
                        }
                        else if (IsInteger(operand1))
                        {
                            value = Convert.ChangeType(Convert.ToInt64(operand1) * Convert.ToInt64(operand2), operand1.GetType());
                        }
                        break;

                    case BinaryOperator.Subtract:
                        // Char minus Char gives the Int32 difference of the codes, e.g. 'c' - 'a'
                        // gives 2.
                        if (operand1 is Char)
                        {
                            value = (Char)operand1 - (Char)operand2;
                        }
                        else if (operand1 is DateTime)
                        {
                            if (operand2 is TimeSpan)
                            {
                                value = ((DateTime)operand1).Subtract((TimeSpan)operand2);
                            }
                            else if (operand2 is Int64)
                            {
                                // Subtracting an Int64 moves the DateTime back by that many ticks.
                                value = ((DateTime)operand1).AddTicks(-(Int64)operand2);
                            }
                        }
                        else if (IsFloatingPoint(operand1))
                        {
                            value = Convert.ChangeType(Convert.ToDouble(operand1) - Convert.ToDouble(operand2), operand1.GetType());
                        }
                        else if (IsInteger(operand1))
                        {
                            value = Convert.ChangeType(Convert.ToInt64(operand1) - Convert.ToInt64(operand2), operand1.GetType());
                        }
                        break;

                    case BinaryOperator.Assignment:
                        // Assignment only targets a node that is a variable reference; any other
                        // left side gives null and nothing is stored.
                        if (!(this.operand1 is VariableExpression))
                        {
                            return null;
                        }
                        // The variable name is taken from the left node's text.
                        string variableName = this.operand1.ToString();
                        try
                        {
                            // When SetValue reports false or throws, a new ConstantContextVariable
                            // holding the value is added to the context instead.
                            if (!context.SetValue(variableName, operand2))
                            {
                                context.Add(new ConstantContextVariable(variableName, operand2));
                            }
                        }
                        catch (Exception)
                        {
                            context.Add(new ConstantContextVariable(variableName, operand2));
                        }
                        // The assignment evaluates to the assigned value, so it can be used inside
                        // a larger condition.
                        value = operand2;
                        break;
                }
                // Operator and type combinations with no rule above leave the result null.
                return value;
            }
            catch (Exception)
            {
                if (this.ExportError)
                {
                    throw;
                }
            }
            return null;
        }

        public override string ToString()
        {
            string oper = null;
            switch (this.op)
            {
                case BinaryOperator.Add:
                    oper = "+";
                    break;

                case BinaryOperator.BitwiseAnd:
                    oper = "&";
                    break;

                case BinaryOperator.BitwiseOr:
                    oper = "|";
                    break;

                case BinaryOperator.BooleanAnd:
                    oper = "&&";
                    break;

                case BinaryOperator.BooleanOr:
                    oper = "||";
                    break;

                case BinaryOperator.Divide:
                    oper = "/";
                    break;

                case BinaryOperator.GreaterThan:
                    oper = ">";
                    break;

                case BinaryOperator.GreaterThanOrEqual:
                    oper = ">=";
                    break;

                case BinaryOperator.Equals:
                    oper = "==";
                    break;

                case BinaryOperator.NotEquals:
                    oper = "!=";
                    break;

                case BinaryOperator.LessThan:
                    oper = "<";
                    break;

                case BinaryOperator.LessThanOrEqual:
                    oper = "<=";
                    break;

                case BinaryOperator.Modulus:
                    oper = "%";
                    break;

                case BinaryOperator.Multiply:
                    oper = "*";
                    break;

                case BinaryOperator.Subtract:
                    oper = "-";
                    break;

                case BinaryOperator.Assignment:
                    oper = "=";
                    break;
            }
            // Renders the left text, the operator symbol and the right text separated by single
            // spaces, and passes the result through the base ToString.
            return ToString(String.Format("{0} {1} {2}", this.operand1.ToString(), oper, this.operand2.ToString()));
        }


        /// <summary>
        /// Set once by the constructor and never changed afterwards, like operand2 and op.
        /// </summary>
        private IExpression operand1;
        private IExpression operand2;
        private BinaryOperator op;
    }
}
