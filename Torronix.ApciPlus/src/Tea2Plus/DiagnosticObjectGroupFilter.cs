/*
 * Filters diagnostic object groups through an optional inclusive collection and an optional
 * exclusive collection, and turns that filter into text and back. ToString writes the type name
 * and then parentheses holding the non-empty Inclusive[...] and Exclusive[...] parts. Parse reads
 * that shape back and builds groups that carry only their name. Clone and Parse both produce
 * filters with fresh collections.
 */
using System;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest;

namespace Torronix.ApciPlus.Tea2Plus {
	[Serializable]
	public class DiagnosticObjectGroupFilter : ITea2PlusParameterFilter {

		public DiagnosticObjectGroupFilter(DiagnosticObjectGroupCollection inclusive)
			: this(inclusive, null) { }

		/// <summary>
		/// Construct.
		/// </summary>
		public DiagnosticObjectGroupFilter(DiagnosticObjectGroupCollection inclusive,
			DiagnosticObjectGroupCollection exclusive)
		{
			Inclusive = inclusive;
			Exclusive = exclusive;
		}

		public DiagnosticObjectGroupCollection Inclusive { get; private set; }

		public DiagnosticObjectGroupCollection Exclusive { get; private set; }

		object IFilter.Clone() { return Clone(); }

		/// <summary>
		/// Each collection is copied through its own Clone and a null stays null, so the copy
		/// shares no collection with the original.
		/// </summary>
		public DiagnosticObjectGroupFilter Clone() {
			return new DiagnosticObjectGroupFilter(
				Inclusive != null ? Inclusive.Clone() : null,
				Exclusive != null ? Exclusive.Clone() : null
			);
		}

		public override string ToString() {
			var builder = new System.Text.StringBuilder();
			if ((Inclusive != null) && (Inclusive.Count > 0)) {
				builder.Append("Inclusive[");
				builder.Append(Inclusive);
				builder.Append("]");
			}

			if ((Exclusive != null) && (Exclusive.Count > 0)) {
				// The comma appears only when the inclusive part was written, so both parts give
				// Name(Inclusive[...],Exclusive[...]) and neither gives Name().
				if (builder.Length > 0) builder.Append(',');
				builder.Append("Exclusive[");
				builder.Append(Exclusive);
				builder.Append("]");
			}
			return string.Format("{0}({1})", GetType().Name, builder);
		}

		
		/// <summary>
		/// This function shouldn't be used to change a filter from inclusive to exclusive or vice versa,
		/// The new outcome from the filter is what will be transferred to the client.
		/// </summary>
		public static IFilter Parse(string expressionString) {
			var idx = expressionString.IndexOf('(');
			const string inclusivePattern = "Inclusive[";
			const string exclusivePattern = "Exclusive[";

			DiagnosticObjectGroupCollection inclusive = null;
			DiagnosticObjectGroupCollection exclusive = null;
			// Everything up to the first parenthesis and all trailing parentheses are dropped,
			// then splitting on "]," leaves one piece per part; an empty Name() yields no pieces
			// at all.
			var str = expressionString.Substring(idx + 1).TrimEnd(')').Split(new string[]{"],"}, StringSplitOptions.RemoveEmptyEntries);
			if (str.Length == 1) {
				//Either Inclusive or Exclusive is used
				var doGroups = str[0].Substring(inclusivePattern.Length).TrimEnd(']').Split(',');
				foreach(var doGroup in doGroups){
					if(str[0].Contains (inclusivePattern))
						(inclusive ?? (inclusive = new DiagnosticObjectGroupCollection(null))).Add(new DiagnosticObjectGroup(doGroup,"",null));
					else
						(exclusive ?? (exclusive = new DiagnosticObjectGroupCollection(null))).Add(new DiagnosticObjectGroup(doGroup,"",null));
				}
			}
			else if (str.Length == 2) {
				//Inclusive is used prior to Exclusive, behavior from the TEA2 branch
				var i = str[0].Substring(inclusivePattern.Length).TrimEnd(']').Split(',');
				// With two pieces the first is always read as inclusive and the second as
				// exclusive, so the order that ToString writes must be kept.
				var e = str[1].Substring(exclusivePattern.Length).TrimEnd(']').Split(',');
				inclusive = new DiagnosticObjectGroupCollection(null);
				exclusive = new DiagnosticObjectGroupCollection(null);
				foreach (var t in i) inclusive.Add(new DiagnosticObjectGroup(t, "", null));
				foreach (var t in e) exclusive.Add(new DiagnosticObjectGroup(t, "", null));
			} else {
				// Reached for zero pieces, as from Name(), or for more than two.
				throw new Exception("Incorrect DiagnosticObjectGroupFilter string.");
			}			
			
			return new DiagnosticObjectGroupFilter(inclusive,exclusive);
		}
	} // class DiagnosticObjectGroupFilter
} // namespace
