// Stands in for the databases behind the app's backend, the job-card check hosts and the sign-in service: the JSON files in Data/, read once at start.
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend
{
    public class ReferenceData
    {
        private static readonly JsonDocumentOptions FileOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };

        /// <summary>People known to the backend (by torronix_id) and to the sign-in service (by user_name).</summary>
        public JsonArray Users { get; private set; }

        /// <summary>Vehicle models with their sub-models and ECUs (models/get-models/).</summary>
        public JsonObject Models { get; private set; }

        public JsonObject DtcDatasets { get; private set; }
        public JsonObject PidDatasets { get; private set; }
        public JsonObject VehicleParameters { get; private set; }
        public JsonObject VehicleHealthTests { get; private set; }
        public JsonNode GdAuthor { get; private set; }

        /// <summary>Job cards with their sessions that exist when the server starts.</summary>
        public JsonArray JobCards { get; private set; }

        /// <summary>Job cards of the approvals host, by job card number.</summary>
        public JsonObject Approvals { get; private set; }

        /// <summary>Tickets of the ticket host, by ticket number.</summary>
        public JsonObject Tickets { get; private set; }

        public static ReferenceData Load(string folder)
        {
            return new ReferenceData
            {
                Users = Read(folder, "users.json").AsArray(),
                Models = Read(folder, "models.json").AsObject(),
                DtcDatasets = Read(folder, "dtc-datasets.json").AsObject(),
                PidDatasets = Read(folder, "pid-datasets.json").AsObject(),
                VehicleParameters = Read(folder, "vehicle-parameters.json").AsObject(),
                VehicleHealthTests = Read(folder, "vehicle-health-tests.json").AsObject(),
                GdAuthor = Read(folder, "gd-author.json"),
                JobCards = Read(folder, "job-cards.json").AsArray(),
                Approvals = Read(folder, "approvals.json").AsObject(),
                Tickets = Read(folder, "tickets.json").AsObject()
            };
        }

        private static JsonNode Read(string folder, string name)
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(folder, name)), null, FileOptions);
        }

        public JsonObject FindUser(string key, string value)
        {
            return Users.OfType<JsonObject>().FirstOrDefault(u => !string.IsNullOrEmpty(value) && (string)u[key] == value);
        }

        public JsonObject FindUser(int id)
        {
            return Users.OfType<JsonObject>().FirstOrDefault(u => (int)u["id"] == id);
        }

        /// <summary>
        /// The vehicle model of a job card as the app reads it (name, model_year, sub_models, parent),
        /// from the id of a sub-model; null when no sub-model has that id.
        /// </summary>
        public JsonObject VehicleModelOfSubModel(string subModelId, out string modelName)
        {
            modelName = null;
            foreach (var model in Models["results"].AsArray().OfType<JsonObject>())
            {
                foreach (var subModel in model["sub_models"].AsArray().OfType<JsonObject>())
                {
                    if (subModel["id"].ToString() == subModelId)
                    {
                        modelName = (string)model["name"];
                        return new JsonObject
                        {
                            ["name"] = (string)subModel["name"],
                            ["model_year"] = (string)subModel["model_year"],
                            ["sub_models"] = null,
                            ["parent"] = new JsonObject
                            {
                                ["name"] = modelName,
                                ["model_year"] = (string)model["model_year"],
                                ["parent"] = ""
                            }
                        };
                    }
                }
            }

            return null;
        }
    }
}
