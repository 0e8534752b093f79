/*
 * Converts parameters and their values both ways between the NAMS contract types and the domain
 * types by registering AutoMapper maps. Inbound, a contract parameter is built through a domain
 * constructor, and its value is passed to ServiceValueToValueConverter. Outbound, members are
 * mapped mostly by convention, and the value is passed to ValueToServiceValueConverter. Both
 * converters call back into context.Mapper for struct, array and bitfield elements, so nested
 * values run through the same converters at every depth. A value type that neither switch
 * recognises ends in an ArgumentException.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;

namespace Torronix.Apis.Nams.Parsers
{
    using Contract = Torronix.GDSP.NAMS.Contract;

    public class ParameterProfile : Profile
    {
        public ParameterProfile()
        {
            // The domain Parameter is created by the constructor lambda below. SourceNodes and
            // ParameterGroup are ignored so AutoMapper neither overwrites them after construction
            // nor reports them as unmapped when the configuration is validated.
            CreateMap<Contract.Parameter, Domain.Parameters.Parameter>()
                .ConstructUsing((x, context) =>
                {
                    //NodeIds finns bara på vissa ställen
                    var valueId = x.Code;
                    // The value is converted before the NodeIds check. That conversion goes
                    // through the IValue map registered below, which delegates to
                    // ServiceValueToValueConverter.
                    var serviceValue = context.Mapper.Map<Contract.Values.IValue, IValue>(x.Value);
                    // When NodeIds is null, the overload without sourceNodes is used, so the
                    // domain constructor's own default applies instead of a mapped null list.
                    if (x.NodeIds != null)
                    {
                        // Each element is converted by whatever map the mapper holds for the
                        // contract node id type.
                        var nodes = context.Mapper.Map<IReadOnlyList<Domain.Products.NodeId>>(x.NodeIds);
                        return new Domain.Parameters.Parameter(valueId, value: serviceValue, sourceNodes: nodes);
                    }
                    else
                    {
                        return new Domain.Parameters.Parameter(valueId, value: serviceValue);
                    }
                })
                .ForMember(dest => dest.SourceNodes, opt => opt.Ignore())
                .ForMember(dest => dest.ParameterGroup, opt => opt.Ignore());
            // ConvertUsing hands the whole conversion to the converter instance, which holds no
            // state and so can be shared by every mapping call.
            CreateMap<Contract.Values.IValue, IValue>()
                .ConvertUsing(new ServiceValueToValueConverter());
            //fr domän -> tjänst
            CreateMap<Domain.Parameters.Parameter, Contract.Parameter>()
                .ForMember(dest => dest.Code, opt => opt.MapFrom(src => src.ParameterCode))
                .ForMember(dest => dest.NodeIds, opt => opt.MapFrom(src => src.SourceNodes))
                ;
            CreateMap<IValue, Contract.Values.IValue>().ConvertUsing(new ValueToServiceValueConverter());
        }

        private class ValueToServiceValueConverter : ITypeConverter<IValue, Contract.Values.IValue>
        {
            public Contract.Values.IValue Convert(IValue value, Contract.Values.IValue destination, ResolutionContext context)
            {
                // Cases match on the runtime type. A closed ScalarValue<T> is a distinct type for
                // each T, so each numeric type needs its own case. A scalar of any other T, or a
                // null value, falls through to default.
                switch (value)
                {
                    case StructValue sval:
                        // Each entry's key becomes the Name.Identifier, and its value is mapped
                        // recursively, which re-enters this converter for nested structs or
                        // arrays.
                        List<Contract.Values.NameValuePair> structValues =
                            sval.Value
                                .Select(keyValuePair => new Contract.Values.NameValuePair { Name = new Contract.Values.Name { Identifier = keyValuePair.Key }, Value = context.Mapper.Map<Contract.Values.IValue>(keyValuePair.Value) })
                                .ToList();
                        return new Contract.Values.StructValue { Elements = structValues };
                    case ArrayValue aval:
                        // Elements keep their order, and each one is mapped recursively.
                        List<Contract.Values.IValue> arrayValues = aval.Value.Select(val => context.Mapper.Map<Contract.Values.IValue>(val)).ToList();
                        return new Contract.Values.ArrayValue { Array = arrayValues };
                    case BitfieldValue bfval:
                        // Each segment's inner Value is wrapped in a contract EnumValue under its
                        // key. The inbound converter reverses this by turning the EnumVal back
                        // into an Int32 BitSegment.
                        List<Contract.Values.NameValuePair> namedEnumValues =
                            bfval.Value
                                .Select(bfv => new Contract.Values.NameValuePair { Name = new Contract.Values.Name { Identifier = bfv.Key }, Value = new Contract.Values.EnumValue() { EnumVal = bfv.Value.Value } })
                                .ToList();
                        return new Contract.Values.BitfieldValue { BitField = namedEnumValues };
                    case EnumValue eval:
                        return new Contract.Values.EnumValue { EnumVal = eval.Value };
                    case BlobValue blval:
                        return new Contract.Values.BlobValue { Blob = blval.Value };
                    case BoolValue bval:
                        return new Contract.Values.BoolValue { Bool = bval.Value };
                    case StringValue strval:
                        return new Contract.Values.StringValue { Text = strval.Value };
                    // Every scalar width ends up in the single Numeric field. Inbound conversion
                    // always produces ScalarValue<double>, so a ScalarValue<int> of 5 comes back
                    // as ScalarValue<double> 5.0 after a round trip.
                    case ScalarValue<sbyte> s:
                        return new Contract.Values.ScalarValue { UnitReference = s.UnitGlobalDataRef, Unit = s.Unit, Numeric = s.Value };
                    case ScalarValue<byte> s:
                        return new Contract.Values.ScalarValue { UnitReference = s.UnitGlobalDataRef, Unit = s.Unit, Numeric = s.Value };
                    case ScalarValue<ulong> s:
                        return new Contract.Values.ScalarValue { UnitReference = s.UnitGlobalDataRef, Unit = s.Unit, Numeric = s.Value };
                    case ScalarValue<long> s:
                        return new Contract.Values.ScalarValue { UnitReference = s.UnitGlobalDataRef, Unit = s.Unit, Numeric = s.Value };
                    case ScalarValue<ushort> s:
                        return new Contract.Values.ScalarValue { UnitReference = s.UnitGlobalDataRef, Unit = s.Unit, Numeric = s.Value };
                    case ScalarValue<short> s:
                        return new Contract.Values.ScalarValue { UnitReference = s.UnitGlobalDataRef, Unit = s.Unit, Numeric = s.Value };
                    case ScalarValue<int> s:
                        return new Contract.Values.ScalarValue { UnitReference = s.UnitGlobalDataRef, Unit = s.Unit, Numeric = s.Value };
                    case ScalarValue<uint> s:
                        return new Contract.Values.ScalarValue { UnitReference = s.UnitGlobalDataRef, Unit = s.Unit, Numeric = s.Value };
                    case ScalarValue<float> s:
                        return new Contract.Values.ScalarValue { UnitReference = s.UnitGlobalDataRef, Unit = s.Unit, Numeric = s.Value };
                    case ScalarValue<double> s:
                        return new Contract.Values.ScalarValue { UnitReference = s.UnitGlobalDataRef, Unit = s.Unit, Numeric = s.Value };
                    default:
                        // The message is the value's ToString output. For a null value it is
                        // empty, because type patterns never match null.
                        throw new ArgumentException($"{value}", nameof(value));
                }
            }
        }

            private class ServiceValueToValueConverter : ITypeConverter<Contract.Values.IValue, IValue>
        {
            public IValue Convert(Contract.Values.IValue serviceValue, IValue destination, ResolutionContext context)
            {
                switch (serviceValue)
                {
                    case Contract.Values.EnumValue eval:
                        return new Domain.Parameters.Values.EnumValue(eval.EnumVal);
                    case Contract.Values.BitfieldValue bfval:
                        // ToDictionary throws if two elements share an identifier or an identifier
                        // is null. Each element value is mapped to a domain EnumValue, and
                        // Convert.ToInt32 then produces the segment, so an EnumVal of 3 gives
                        // BitSegment(3). A value outside the Int32 range makes Convert.ToInt32
                        // throw.
                        return new Domain.Parameters.Values.BitfieldValue(
                            bfval.BitField.ToDictionary(
                                elem => elem.Name.Identifier,
                                elem => new Domain.Parameters.Values.BitSegment(
                                    System.Convert.ToInt32(context.Mapper.Map<Domain.Parameters.Values.EnumValue>(elem.Value).Value))));
                    case Contract.Values.StructValue sval:
                        // Element values are mapped recursively, and a duplicate or null
                        // identifier makes ToDictionary throw.
                        return new Domain.Parameters.Values.StructValue(
                            sval.Elements.ToDictionary(
                                elem => elem.Name.Identifier,
                                elem => context.Mapper.Map<IValue>(elem.Value)));
                    case Contract.Values.ArrayValue aval:
                        return new ArrayValue(
                            aval.Array
                                .Select(value => context.Mapper.Map<IValue>(value)).ToList());
                    case Contract.Values.BlobValue blval:
                        return new Domain.Parameters.Values.BlobValue(blval.Blob);
                    case Contract.Values.ScalarValue cval:
                        // Every contract scalar becomes a double-typed domain scalar, whatever
                        // numeric type it came from.
                        return new Domain.Parameters.Values.ScalarValue<double>(cval.Numeric, cval.Unit, cval.UnitReference);
                    case Contract.Values.BoolValue bval:
                        return new Domain.Parameters.Values.BoolValue(bval.Bool);
                    case Contract.Values.StringValue strval:
                        return new Domain.Parameters.Values.StringValue(strval.Text);
                    default:
                        // A null or unrecognised contract value lands here and throws.
                        throw new ArgumentException($"{serviceValue}", nameof(serviceValue));
                }
            }
        }
    }
}
