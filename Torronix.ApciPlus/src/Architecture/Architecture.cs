/*
 * Declares the contracts shared across the architecture layer: objects that collect exceptions,
 * per-node fingerprint lists, component captions and the data sources that supply them, named
 * streams, and detailed DTC implementation info. Filters are composed as trees of
 * IFilterExpression nodes, which IExpressionVisitior walks, with binary nodes holding a left and a
 * right operand. FilterOperation lists the operations a node of such a tree can stand for.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture
{
	public interface ICanHaveErrors
	{
		System.Collections.ObjectModel.ReadOnlyCollection<Exception> Errors { get; }

		void ClearErrors();
	}

	public interface ICanHaveFingerprints
	{
		Dictionary<INodeId, List<IFingerprint>> Fingerprints { get; }
	}

	public interface IComponentCaption
	{
		ITextPropertyValue Caption { get; }
		string PartNumber { get; }
		ModuleType ModuleType { get; }
	}

	public interface IComponentCaptionDataSource : IDataSource
	{
		/// <summary>
		/// Captions come keyed by string, for the components that the filter selects.
		/// </summary>
		IDictionary<string,IComponentCaption> GetCaptions(IFilterExpression<IComponentFilter> filter);
	}

	[Obsolete]
	public interface IDataParameterProperties
	{
		bool GetParameterData(IParameter param, INode node);
		bool GetParameterData(IParameter param, IVehicle v);
	}

	public interface IDataStreamSource
	{
		System.IO.Stream GetStream(string streamId);
	}

	public interface IDtcImplementationInfo
	{
		bool IsEmpty { get; }

		string FailureEvent { get; }
		string PossibleRootCause { get; }
		IEnumerable<IRootCause> PossibleRootCauses { get; }
		IEnumerable<ISymptom> ObservableSymptoms { get; }
		string InhibitionCriteria { get; }
		string InhibitedByTheFollowingDtcs { get; }
		string DtcMonitorTestConditions { get; }
		string DtcMonitorDetectionTime { get; }
		string FunctionalBehaviorDescription { get; }
		VehicleModeFlag VehicleModeSpecificDtc { get; }
		string ProcedureToEraseConfirmedDtc { get; }
		string ProposedManufacturingCorrectiveAction { get; }
		string ConnectorInformation { get; }
	}

	public interface IDtcImplementationInfoSource
	{
		IDtcImplementationInfo GetDtcImplementationInfo(string msw, string failureComponentDoid, byte ftb);
		IDtcImplementationInfo GetDtcImplementationInfo(INode node, IFault fault);
	}

	/// <summary>
	/// Binary and unary nodes get both Visit and EndVisit, so a walker can act before and after
	/// their operands; single filters and the two constants are leaves and only get Visit.
	/// </summary>
	public interface IExpressionVisitior<I> where I : IFilter
	{
		void Visit(IBinaryExpression<I> node);
		void EndVisit(IBinaryExpression<I> node);
		void EndVisit(IUnaryExpression<I> node);
		void Visit(ISingleExpression<I> node);
		void Visit(ITrueConstant<I> node);
		void Visit(IFalseConstant<I> node);
		void Visit(IUnaryExpression<I> node);
	}

	public interface IBinaryExpression<I> : IFilterExpression<I> where I : IFilter
	{
		IFilterExpression<I> Left { get; }
		IFilterExpression<I> Right { get; }

		/// <summary>
		/// These swap an operand in place, so a visitor can rewrite the tree without rebuilding the
		/// parent node.
		/// </summary>
		void ReplaceLeft(IFilterExpression<I> newLeft);
		void ReplaceRight(IFilterExpression<I> newRight);
	}

	public interface IDataSource : IDisposable
	{
		string GetDescription();
	}

	public enum FilterOperation
	{
		/// <summary>
		/// Represents a false constant
		/// </summary>
		False,
		/// <summary>
		/// Represents a true constant
		/// </summary>
		True,
		And,
		Or,
		Filter,
		Not,

		/// <summary>
		/// Other names of And and Filter.
		/// </summary>
		AND = And,
		/// <summary>
		/// Aliases share their value (AND is 2, FilterObject is 4), so a switch cannot list both
		/// names of one value, and ToString may print either name.
		/// </summary>
		FilterObject = Filter,
	}
}
