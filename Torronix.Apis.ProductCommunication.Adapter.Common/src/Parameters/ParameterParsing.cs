using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.MetaData;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
	/// <summary>
	/// Helper class to convert between the Parameter classes in the Domain and the Parameters used in ApciPlus
	/// </summary>
	internal class ParameterParsing : ParameterValueParsing
	{
		#region Private Methods

		/// <summary>
		/// Converts an ApciPlus parameter to a Domain parameter
		/// </summary>
		/// <param name="parameter"></param>
		/// <param name="sourceNodes">The sourceNodes to be used</param>
		/// <returns></returns>
		/// <exception cref="InvalidOperationException"></exception>
		internal Parameter ConvertFromApci(IParameter parameter, IEnumerable<Node> sourceNodes)
		{
			if (parameter == null)
			{
				return null;
			}

			var parameterId = parameter.Id.Code;

			if (parameterId == null)
			{
				throw new InvalidOperationException("ParameterFormatException - Wrong Format on Parameter supplied");
			}

			var parameterGroups = GetParameterGroup(parameter);
			var metaData = GetMetadata(parameter.Value);
			var value = GetValue(parameter.Value);
			var accessModeType = parameter.AccessMode;
			return new Parameter(parameterId, parameterGroups, metaData, value, (Domain.Parameters.AccessModeType)accessModeType, sourceNodes?.Select(node => node.NodeId).ToList());
		}

		/// <summary>
		/// Converts parameter.DiagnosticObjectGroups to a list of strings
		/// </summary>
		/// <param name="parameter"></param>
		/// <returns>The ids of the parameter's diagnostic object groups, or an empty list.</returns>
		private IReadOnlyList<string> GetParameterGroup(IParameter parameter)
		{
			List<string> result = new List<string>();

			// must be a discriminated union, but is not supported
			if (parameter is ITea2PlusParameter tea2PlusParameter && tea2PlusParameter.DiagnosticObjectGroups != null && tea2PlusParameter.DiagnosticObjectGroups.Count > 0)
			{
				foreach (var group in tea2PlusParameter.DiagnosticObjectGroups)
				{
					result.Add(group.Id);
				}
			}

			return result;
		}

		#endregion
	}
}
