using System;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Provides the database parameters.
    /// </summary>
    public interface IParameterDataSource : IDataSource, IDisposable
    {
        /// <summary>
        /// Gets the IParameterManagerMetadata.
        /// </summary>        
        IParameterMetadataSource MetadataSource { get; }
        /// <summary>
        /// Gets The parameter bindings IParameterManagerBinding.
        /// </summary>        
        IParameterBindingSource BindingSource { get; }
        /// <summary>
        /// Gets The parameter presentation IParameterManagerPresentation.
        /// </summary>        
        IParameterPresentationSource PresentationSource { get; }
        /// <summary>
        /// Gets The parameter DID Info IParameterManagerDidInfoSource.
        /// </summary>                
        IParameterDidInfoSource DidInfoSource { get; }
        /// <summary>
        /// Gets the special IMinMaxParameterSource for min max calculations for scalars parameters.
        /// </summary>        
        IMinMaxParameterSource MinMaxParameterSource { get; }
    }
}
