/*
 * Applies one prefix or postfix operator to a single operand expression, or builds an object by
 * reflection for the New operator. Evaluate first evaluates the operand, passing the shared error
 * flag on, then switches on the operator; numeric results are converted back to the operand's own
 * runtime type. Any exception is caught and either rethrown, when ExportError is set, or turned
 * into a null result. ToString rebuilds the operator text around the operand's text.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Torronix.ApciPlus.Architecture.Conditions
{
    [System.Serializable]
    internal sealed class UnaryExpression : BaseExpression, IUnaryExpression
    {
        private IExpression operand;
        private UnaryOperator op;

        public UnaryExpression(UnaryOperator op, IExpression operand)
        {
            this.op = op;
            this.operand = operand;
        }

        /// <summary>
        /// Yields null when the stored operand does not also implement IBaseExpression.
        /// </summary>
        public IBaseExpression Operand
        {
            get { return this.operand as IBaseExpression; }
        }

        public UnaryOperator Op
        {
            get { return this.op; }
        }

        public override object Evaluate(IEvaluationContext context)
        {
            try
            {
                // Evaluated first for every operator. For New this value is kept only if no type
                // is found, or if no constructor matches and the value is not null.
                object value = this.operand.Evaluate(context, this.exportError);
                // A null operand gives a null result for every operator except New, which works
                // from the operand's text instead of its value.
                if ((value != null) || (this.op == UnaryOperator.New))
                {
                    switch (this.op)
                    {
                        case UnaryOperator.BitwiseComplement:
                            // Only the four 32- and 64-bit integer types are complemented, so
                            // Int32 0 becomes -1; any other type, smaller integers included,
                            // passes through unchanged.
                            if (value.GetType() == typeof(UInt32))
                            {
                                value = ~((UInt32)value);
                            }
                            else if (value.GetType() == typeof(Int32))
                            {
                                value = ~((Int32)value);
                            }
                            else if (value.GetType() == typeof(UInt64))
                            {
                                value = ~((UInt64)value);
                            }
                            else if (value.GetType() == typeof(Int64))
                            {
                                value = ~((Int64)value);
                            }
                            break;

                        case UnaryOperator.BooleanNot:
                            // A non-Boolean operand is returned unchanged rather than raising an
                            // error.
                            if (value.GetType() == typeof(Boolean))
                            {
                                value = !((Boolean)value);
                            }
                            break;

                        case UnaryOperator.UnaryMinus:
                            // Floating values are negated as Double and converted back to their
                            // own type.
                            if (IsFloatingPoint(value))
                            {
                                value = Convert.ChangeType(-Convert.ToDouble(value), value.GetType());
                            }
                            // Integers are negated as Int64 and converted back: Int32 5 gives
                            // Int64 -5 and then Int32 -5. For an unsigned operand the negative
                            // value cannot be converted, so Convert.ChangeType throws
                            // OverflowException and the catch below handles it.
                            if (IsInteger(value))
                            {
                                value = Convert.ChangeType(-Convert.ToInt64(value), value.GetType());
                            }
                            break;

                        // The result is the operand plus one in the operand's own type, e.g. Int32
                        // 3 gives 4.
                        case UnaryOperator.PreIncrement:
                            if (IsFloatingPoint(value))
                            {
                                value = Convert.ChangeType(Convert.ToDouble(value) + 1.0, value.GetType());
                            }
                            if (IsInteger(value))
                            {
                                value = Convert.ChangeType(Convert.ToInt64(value) + 1, value.GetType());
                            }
                            break;

                        // Computes the incremented value and then returns it minus one, so the
                        // result equals the original operand: Int32 3 becomes 4 and 3 is returned.
                        case UnaryOperator.PostIncrement:
                            if (IsFloatingPoint(value))
                            {
                                value = Convert.ChangeType(Convert.ToDouble(value) + 1.0, value.GetType());
                                return Convert.ChangeType(Convert.ToDouble(value) - 1.0, value.GetType());
                            }
                            if (IsInteger(value))
                            {
                                value = Convert.ChangeType(Convert.ToInt64(value) + 1, value.GetType());
                                return Convert.ChangeType(Convert.ToInt64(value) - 1, value.GetType());
                            }
                            break;

                        // The result is the operand minus one in its own type, e.g. Int64 10 gives
                        // 9.
                        case UnaryOperator.PreDecrement:
                            if (IsFloatingPoint(value))
                            {
                                value = Convert.ChangeType(Convert.ToDouble(value) - 1.0, value.GetType());
                            }
                            if (IsInteger(value))
                            {
                                value = Convert.ChangeType(Convert.ToInt64(value) - 1, value.GetType());
                            }
                            break;

                        // Computes the decremented value and returns it plus one, so the original
                        // operand is the result: Int32 3 becomes 2 and 3 is returned.
                        case UnaryOperator.PostDecrement:
                            if (IsFloatingPoint(value))
                            {
                                value = Convert.ChangeType(Convert.ToDouble(value) - 1.0, value.GetType());
                                return Convert.ChangeType(Convert.ToDouble(value) + 1.0, value.GetType());
                            }
                            if (IsInteger(value))
                            {
                                value = Convert.ChangeType(Convert.ToInt64(value) - 1, value.GetType());
                                return Convert.ChangeType(Convert.ToInt64(value) + 1, value.GetType());
                            }
                            break;

                        // New expects operand text of the form TypeName(arg, arg).Member; the name
                        // must be one that Assembly.GetType can resolve, which means a
                        // namespace-qualified full name.
                        case UnaryOperator.New:
                            {
                                // Works from the operand's rendered text, because the tokenizer
                                // kept the whole constructor call as one literal.
                                string operandText = this.operand.ToString();
                                int openIndex = operandText.IndexOf('(');
                                int closeIndex = operandText.LastIndexOf(')');
                                string typeName = operandText.Substring(0, openIndex);
                                // Anything after the closing parenthesis, minus a leading dot, is
                                // a member path to read from the new object: "Foo(1).Bar" gives
                                // typeName "Foo" and properties "Bar".
                                string properties = closeIndex != -1 ? operandText.Substring(closeIndex + 1) : string.Empty;
                                if (properties.StartsWith("."))
                                {
                                    properties = properties.Substring(1);
                                }
                                object[] paramList = null;

                                Type[] paramTypes = null;
                                // Arguments exist only when at least one character lies between
                                // the parentheses; "Foo()" leaves paramList null and takes the
                                // parameterless route below.
                                if (openIndex + 1 < closeIndex)
                                {
                                    // Each comma-separated argument is parsed and evaluated as its
                                    // own expression against the same context, and its runtime
                                    // type, or Object for null, is recorded; "Foo(1, 'x')" gives
                                    // Int64 1 and the string x. A comma inside quotes or inner
                                    // brackets stays in its argument.
                                    string[] parameters = SplitArguments(operandText.Substring(openIndex + 1, closeIndex - openIndex - 1));
                                    paramList = new object[parameters.Length];
                                    paramTypes = new Type[parameters.Length];
                                    for (int i = 0; i < parameters.Length; i++)
                                    {
                                        IExpression pExp = ExpressionParser.Parse(parameters[i]);
                                        paramList[i] = pExp == null ? null : pExp.Evaluate(context, this.exportError);
                                        paramTypes[i] = paramList[i] == null ? typeof(System.Object) : paramList[i].GetType();
                                    }
                                }

                                Type type = null;
                                // Searches the loaded assemblies in the order the AppDomain
                                // returns them and stops at the first that knows the name.
                                foreach (Assembly assem in AppDomain.CurrentDomain.GetAssemblies())
                                {
                                    type = assem.GetType(typeName);
                                    if (type != null)
                                    {
                                        break;
                                    }
                                }
                                if (type != null)
                                {
                                    if (paramList != null)
                                    {
                                        ConstructorInfo typeConstructor = null;
                                        // Takes the first declared constructor, in reflection
                                        // order, whose parameter count matches and whose arguments
                                        // all convert with Convert.ChangeType; converted values
                                        // are written back into paramList, so Int64 1 for an Int32
                                        // parameter becomes Int32 1.
                                        ConstructorInfo[] constructors = type.GetTypeInfo().DeclaredConstructors.ToArray();
                                        foreach (ConstructorInfo constructor in constructors)
                                        {
                                            if (paramList == null)
                                            {
                                                if (constructor.GetParameters().Count() == 0)
                                                {
                                                    typeConstructor = constructor;
                                                    break;
                                                }
                                                continue;
                                            }

                                            if (paramList.Length == constructor.GetParameters().Count())
                                            {
                                                Int32 index = 0;
                                                bool error = false;
                                                object[] converted = (object[])paramList.Clone();
                                                foreach (ParameterInfo parameter in constructor.GetParameters())
                                                {
                                                    try
                                                    {
                                                        converted[index] = Convert.ChangeType(paramList[index], parameter.ParameterType);
                                                    }
                                                    catch (Exception)
                                                    {
                                                        error = true;
                                                        break;
                                                    }
                                                    index++;
                                                }
                                                if (!error)
                                                {
                                                    paramList = converted;
                                                    typeConstructor = constructor;
                                                    break;
                                                }
                                            }
                                        }

                                        if (typeConstructor != null)
                                        {
                                            value = typeConstructor.Invoke(paramList);
                                        }
                                    }

                                    // Falls back to Activator.CreateInstance when there are no
                                    // arguments, which uses the parameterless constructor, or when
                                    // the constructor search left no object.
                                    if ((paramList == null) || (value == null))
                                    {
                                        value = Activator.CreateInstance(type, paramList);
                                    }
                                }

                                // A member path is resolved against the new object through a
                                // BoundContextVariable named "tmp", and its Value replaces the
                                // object as the result.
                                if ((value != null) && (properties != null) && (properties != string.Empty))
                                {
                                    BoundContextVariable boundContextVariable = new BoundContextVariable("tmp", null, properties, value);
                                    value = boundContextVariable.Value;
                                }
                            }
                            break;
                    }
                }

                return value;
            }
            catch (Exception)
            {
                // With ExportError set the original exception reaches the caller; otherwise the
                // failure is reported as null.
                if (this.ExportError)
                {
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Only ~, !, +, - and new are rendered; the increment and decrement operators add no
        /// symbol, so their text is just the operand's.
        /// </summary>
        public override string ToString()
        {
            string oper = null;
            switch (this.op)
            {
                case UnaryOperator.BitwiseComplement:
                    oper = "~";
                    break;
                case UnaryOperator.BooleanNot:
                    oper = "!";
                    break;
                case UnaryOperator.UnaryPlus:
                    oper = "+";
                    break;
                case UnaryOperator.UnaryMinus:
                    oper = "-";
                    break;
                case UnaryOperator.New:
                    oper = "new ";
                    break;
                default:
                    break;
            }

            return ToString(string.Format("{0}{1}", oper, this.operand.ToString()));
        }

        private static string[] SplitArguments(string text)
        {
            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            int depth = 0;
            char quote = '\0';
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '(' || c == '[' || c == '{') depth++;
                else if (c == ')' || c == ']' || c == '}') depth--;
                else if (c == ',' && depth == 0)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts.ToArray();
        }
    }
}
