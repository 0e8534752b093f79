/*
 * Checks that deserializing a Parameter with Json.NET picks each concrete type from the fields
 * present in the JSON object. Numeric gives a ScalarValue, Text gives a StringValue, Mid gives a
 * Tea2NodeId and NodeName gives a Tea2PlusNodeId. A value object with none of these fields becomes
 * null.
 */
using Newtonsoft.Json;
using Torronix.GDSP.NAMS.Contract;
using Torronix.GDSP.NAMS.Contract.Values;
using Xunit;

namespace BeldaRen.Tests.Foundation
{
    public class NamsContractTests
    {
        [Fact]
        public void ConvertersPickTheConcreteTypeFromTheFields()
        {
            var parameter = JsonConvert.DeserializeObject<Parameter>(
                @"{""Code"":""P1E1U"",""Value"":{""Unit"":""V"",""UnitReference"":""volt"",""Numeric"":22.4},
                   ""NodeIds"":[{""Mid"":128},{""NodeName"":{""Family"":1,""Type"":2,""Position"":0}}]}");

            Assert.Equal(22.4, Assert.IsType<ScalarValue>(parameter.Value).Numeric);
            Assert.Equal(128, Assert.IsType<Tea2NodeId>(parameter.NodeIds[0]).Mid);
            Assert.Equal(2, Assert.IsType<Tea2PlusNodeId>(parameter.NodeIds[1]).NodeName.Type);
            // With Text and no Numeric, the same UnitReference field leads to StringValue instead
            // of ScalarValue.
            Assert.IsType<StringValue>(JsonConvert.DeserializeObject<Parameter>(@"{""Value"":{""Text"":""x"",""UnitReference"":""u""}}").Value);
            Assert.Null(JsonConvert.DeserializeObject<Parameter>(@"{""Value"":{}}").Value);
        }
    }
}
