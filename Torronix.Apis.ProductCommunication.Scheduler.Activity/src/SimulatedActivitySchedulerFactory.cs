/*
 * Creates simulated activity schedulers that share one set of nodes, parameters and delay. The
 * constructor replaces any null list with built-in sample data: three nodes under one product
 * identifier, and two parameters, one scalar and one struct holding two five-element arrays.
 * CreateActivityScheduler ignores its adapter factory and gateway and returns an already completed
 * task holding a new scheduler that uses this factory's lists directly.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ServicesGateway;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    public class SimulatedActivitySchedulerFactory : IActivitySchedulerFactory
    {
        public List<Node> Nodes { get; }

        public List<Parameter> Parameters { get; }

        public int SimulatedDelay { get; }

        public SimulatedActivitySchedulerFactory(
            List<Node> nodes = null,
            List<Parameter> parameters = null,
            int simulatedDelay = 0)
        {
            Nodes = nodes;
            // Each list is checked on its own, so passing only nodes still gets the sample
            // parameters. An empty list is kept as it is and yields no nodes.
            if (nodes == null)
            {
                var productId = new ProductId(new ChassisId("RIG", "950069"));
                Nodes = new List<Node>
                {
                    new Node(new NodeNameId("2", "1", "0"))
                    {
                        ProductId = productId
                    },
                    new Node(new NodeNameId("1", "1", "0"))
                    {
                        ProductId = productId
                    },
                    new Node(new NodeNameId("3", "1", "0"))
                    {
                        ProductId = productId
                    }
                };
            }

            Parameters = parameters;
            if (parameters == null)
            {
                // A ParameterReaderRequest is answered only for codes found in this list, so a
                // request for other codes produces no parameter responses.
                Parameters = new List<Parameter>
                {
                    new Parameter("P1E1U", new List<string>(), null, new ScalarValue<double>(22.4, "V", "ref")),
                    new Parameter("P1DE1", new List<string>(), null, new StructValue(new Dictionary<string, IValue>
                    {
                        {
                            "Brake_lining_remaining", new ArrayValue(new List<IValue>
                            {
                                new ScalarValue<double>(75.3, "%", "ref"),
                                new ScalarValue<double>(70.1, "%", "ref"),
                                new ScalarValue<double>(65.2, "%", "ref"),
                                new ScalarValue<double>(50.8, "%", "ref"),
                                new ScalarValue<double>(47.6, "%", "ref")
                            })
                        },
                        {
                            "Measured_wear_sensor_voltage", new ArrayValue(new List<IValue>
                            {
                                new ScalarValue<double>(1.4, "V", "ref"),
                                new ScalarValue<double>(1.9, "V", "ref"),
                                new ScalarValue<double>(2.4, "V", "ref"),
                                new ScalarValue<double>(3.8, "V", "ref"),
                                new ScalarValue<double>(4.6, "V", "ref")
                            })
                        }
                    }))
                };
            }
            
            // Zero, the default, makes the simulator answer without sleeping between responses.
            SimulatedDelay = simulatedDelay;
        }

        public Task<IActivityScheduler> CreateActivityScheduler(IAdapterFactory adapterFactory,
            IPingAccessGateway gateway)
        {
            // Every call builds a new scheduler, but they all share the same List instances, so a
            // change to Nodes or Parameters reaches every scheduler made by this factory.
            return Task.FromResult<IActivityScheduler>(new SimulatedActivityScheduler(Nodes, Parameters,
                SimulatedDelay));
        }
    }
}
