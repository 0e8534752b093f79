/*
 * Builds the JSON body of an initialization request. BuildRequest fills the dynamic request object
 * it is given with a data node, which combines fixed user and application fields, a communication
 * unit, and the vehicle's identifiers with one JSON entry per electronic unit.
 */
using System;
using Torronix.Apis.Domain.Products;
using Newtonsoft.Json.Linq;

namespace Torronix.Apis.ProductHistory.Requests
{
    internal class InitializeRequest : Request
    {
        public InitializeRequest(Product product, string deviceId) : base(product, deviceId) { }

        protected override void BuildRequest(dynamic request)
        {
            request.data = BuildData();
        }

        private dynamic BuildData()
        {
            dynamic data = new JObject();

            data.user = BuildUser();
            data.application = BuildApplication();
            data.communicationUnit = "VOCOM FOB";
            data.product = BuildProduct();

            return data;
        }

        dynamic BuildProduct()
        {
            dynamic product = new JObject();

            // Here this.product is the inherited member, not the local JObject of the same name.
            product.company = this.product.CompanyCode;
            product.model = this.product.ModelId;
            product.registrationNumber = this.product.RegistrationNumber;

            product.nodes = new JArray();

            // Nodes are added in collection order, and each is given the chassis id. An empty
            // collection still yields an empty array.
            foreach(var node in this.product.Nodes)
            {
                product.nodes.Add(node.ToJsonObject(this.product.ProductId.ChassisId));
            }

            return product;
        }

        static dynamic BuildApplication()
        {
            dynamic application = new JObject();

            application.id = "Masu";
            application.versions = new JObject();
            application.versions.csdk = "0.7.0";
            // The "zzz" format gives the machine's current UTC offset, such as +02:00.
            application.timeZoneDefinition = DateTimeOffset.Now.ToString("zzz");
            
            return application;
        }

        static dynamic BuildUser()
        {
            dynamic user = new JObject();

            user.partnerId = "BA0000";
            user.partnerName = "TestMasuPartner";

            return user;
        }
    }
}
