/*
 * Builds the parameter filter for transferable parameters from the vehicle's first Tea2 node. It
 * combines that node's Mid, MSW part number and DS1 part number into one tuple, together with a
 * fixed list of two byte values.
 */
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using ParameterFilter = Torronix.ApciPlus.Tea2.ParameterFilter;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions
{
    internal class TransferableParameterFilter: IParametersFilter
    {
        public IFilterExpression<IParameterFilter> GetFilter( IVehicle vehicle )
        {
            // A null node collection and a vehicle without Tea2 nodes both end in
            // ParameterFailedException; when several Tea2 nodes exist, only the first is used.
            var tea2 = vehicle.Nodes?.OfType<Tea2Node>().FirstOrDefault();
            if( tea2 == null )
            {
                throw new ParameterFailedException("Unable to build parameter builder. No TEA2 nodes found.");
            }

            // The result is a single expression holding one tuple, built from that node alone.
            return new SingleExpression<IParameterFilter>
                ( new ParameterFilter( new List<MidMswDst1Tuple>
                                       {
                                           new MidMswDst1Tuple(
                                               tea2.Mid,
                                               tea2.MswPartnumber,
                                               tea2.Ds1Partnumber
                                            )
                                       },
                                       new List<byte>
                                       {
                                           4,
                                           6
                                       })
                );
        }
    }
}
