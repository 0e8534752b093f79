/*
 * Loads JSON files embedded in the app's assembly and turns them into model objects for faults,
 * DTC descriptions, parameter lists and compression tests. Each loader passes its file name to
 * ReadTextFile, which reads the whole resource as text. The loader then deserializes that text
 * with Newtonsoft.Json into the requested type. Errors do not reach the caller: ReadTextFile
 * returns an empty string when reading fails, and each loader catches exceptions and returns null
 * instead, so callers should check for null and for empty text.
 */
using BeldaRen.Model.FaultM;
using BeldaRen.Model.LiveParameter;
using BeldaRen.Model.WriteParameter;
using BeldaRen.Model.CompressionTestM;
using BeldaRen.Model.BS6;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;
using SkiaSharp;
using Microcharts;
using Plugin.Connectivity;
using BeldaRen.Model.BitSegmentM;
using BeldaRen.Model.Bs6FaulDes;

namespace BeldaRen.JsonFiles
{
   public class Services
    {
        HttpClient client;

        public Services()
        {
        }


        /// <summary>
        /// Returns the embedded file's raw text, with no parsing. A missing or unreadable resource
        /// gives "" from ReadTextFile rather than null.
        /// </summary>
        public string ReadDataFromVehilce(string FileName)
        {
            try
            {
                return ReadTextFile(FileName);

            }
            catch (System.Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Runs the same code as ReadDataFromVehilce, so the two differ only by name and FileName
        /// alone decides which data comes back.
        /// </summary>
        public string ReadDataFromCentral(string FileName)
        {
            try
            {
                return ReadTextFile(FileName);
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// Parses the text as a JSON array of FaultModel. Any exception during parsing, such as
        /// malformed JSON, is caught and yields null.
        /// </summary>
        public List<FaultModel> GetFaultList(string FileName)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<FaultModel>>(ReadTextFile(FileName));
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }
        public Bs6FaulDesModel ReadDtcList(string FileName)
        {
            try
            {
                // Despite its name, path holds the file's JSON text, not a file path.
                string path = ReadTextFile(FileName);
                dynamic jsonObject;
                // The text is re-encoded as UTF-8 bytes so it can be read back through a stream
                // and a JsonTextReader. The nested using blocks dispose the JSON reader, the
                // stream reader and the memory stream, in that order.
                using (MemoryStream fileStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(path)))
                {

                    using (StreamReader streamReader = new StreamReader(fileStream))
                    {

                        using (JsonReader reader = new JsonTextReader(streamReader))
                        {

                            JsonSerializer serializer = new JsonSerializer();
                            jsonObject = serializer.Deserialize<Bs6FaulDesModel>(reader);
                        }
                    }
                }
                // jsonObject is dynamic, so the conversion to Bs6FaulDesModel happens at run time
                // when the value is returned.
                return jsonObject;
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }
        public LiveParameterModel BS6Parameterlist(string FileName)
        {
            try
            {
                return JsonConvert.DeserializeObject<LiveParameterModel>(ReadTextFile(FileName));
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// GetWriteParameterList, GetTGW2CalibrationList and GetWriteParameterList1 run identical
        /// code into ParameterModel, so which data comes back depends only on FileName.
        /// </summary>
        public ParameterModel GetWriteParameterList(string FileName)
        {
            try
            {
                return JsonConvert.DeserializeObject<ParameterModel>(ReadTextFile(FileName));
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }

        public ParameterModel GetTGW2CalibrationList(string FileName)
        {
            try
            {
                return JsonConvert.DeserializeObject<ParameterModel>(ReadTextFile(FileName));
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }

        public ParameterModel GetWriteParameterList1(string FileName)
        {
            try
            {
                return JsonConvert.DeserializeObject<ParameterModel>(ReadTextFile(FileName));
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }
        public CompressionTestModel CompressionTest(string FileName)
        {
            try
            {
                return JsonConvert.DeserializeObject<CompressionTestModel>(ReadTextFile(FileName));
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }

        public string ReadTextFile(string FileName)
        {
            try
            {

                // GetType().Assembly is the assembly that contains Services, so the JSON resources
                // must be embedded in that same project.
                var _assembly = GetType().Assembly;
                // The resource name is the namespace prefix plus the file name, so each JSON file
                // has to be an embedded resource in the BeldaRen.JsonFiles folder. An unknown name
                // gives a null stream, the StreamReader constructor throws, and the method returns
                // "".
                Stream stream = _assembly.GetManifestResourceStream("BeldaRen.JsonFiles." + FileName);
                string text = "";
                using (var reader = new StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }
                return text;
            }
            catch (System.Exception ex)
            {
                return "";
            }
        }
    }

}
