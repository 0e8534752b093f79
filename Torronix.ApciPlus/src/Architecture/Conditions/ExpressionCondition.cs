/*
 * Wraps an expression as a named condition that holds only when the expression evaluates to
 * something that converts to true. It can write itself to XML as an element holding the expression
 * text. ReadXml reads that element back and parses the text again into an expression.
 */
using System;
using Torronix.ApciPlus.Utilities;
using System.Xml;

namespace Torronix.ApciPlus.Architecture.Conditions
{
    [Serializable]
    internal class ExpressionCondition : ICondition, IApciPlusXmlSerializable
    {
        private IExpression expression;
        private string name;

        public ExpressionCondition()
        {
            this.expression = null;
            this.name = "";
        }

        public ExpressionCondition(IExpression expression)
        {
            this.expression = expression;
            this.name = "";
        }

        public ExpressionCondition(IExpression expression, string name)
        {
            this.expression = expression;
            this.name = name;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public IExpression Expression
        {
            get
            {
                return expression;
            }
            set
            {
                expression = value;
            }
        }

        /// <summary>
        /// Any exception from evaluation or conversion, including one caused by a null expression,
        /// yields false. A null result also converts to false.
        /// </summary>
        public bool Check(Context context)
        {
            try
            {
                return Convert.ToBoolean(expression.Evaluate(context));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override string ToString()
        {
            return expression.ToString();
        }

        #region IApciPlusXmlSerializable Members

        void IApciPlusXmlSerializable.ReadXml(XmlReader reader)
        {
            // Skips forward through the reader until it reaches an ExpressionCondition start
            // element. Reaching the end of input first throws ArgumentException.
            while (!reader.IsStartElement() || !(reader.LocalName.Equals("ExpressionCondition")))
            {
                if (!reader.Read())
                    throw new ArgumentException("Invalid xml", "reader");
            }

            name = reader.GetAttribute("name", "");

            reader.ReadStartElement("ExpressionCondition", "");

            // Text that fails to parse leaves expression null. The read itself still succeeds, and
            // a later Check returns false.
            try
            {
                expression = ExpressionParser.Parse(reader.ReadContentAsString());
            }
            catch (Exception)
            {
                expression = null;
            }

            reader.ReadEndElement();
        }

        void IApciPlusXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ExpressionCondition");
            writer.WriteAttributeString("name", name);
            // The element carries the name and the assembly-qualified type name as attributes. Its
            // text is the expression's ToString output, which ReadXml passes to
            // ExpressionParser.Parse.
            writer.WriteAttributeString("type", this.GetType().AssemblyQualifiedName);
            writer.WriteString(expression.ToString());
            writer.WriteEndElement();
        }

        #endregion
    }
}
