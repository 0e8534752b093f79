/*
 * Wraps the app's HTTP calls to a JWT-protected REST backend and to a few separate services. Most
 * methods put a new HttpClient into the shared client field, serialize a model with
 * Newtonsoft.Json, send it, and deserialize the reply into a model type. Credentials come from a
 * token argument, from App.JwtToken, or from a Basic header, and most paths are appended to
 * BaseUrl. Several reads cache raw response JSON in Xamarin.Essentials Preferences so that later
 * code and offline fallbacks can reuse it, and the job-card calls set App.IsOffline. Failures are
 * mostly absorbed: callers get null, an empty value or a model whose message carries the error,
 * often after an alert dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Model.FlashModel;
using BeldaRen.Model.LogFile;
using BeldaRen.Model.ServerModels;
using BeldaRen.ViewModels;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BeldaRen.Services
{
    /// <summary>
    /// Keeps no state besides client and BaseUrl, so one instance can serve every call. Because
    /// nearly every method replaces client, concurrent calls on the same instance leave the field
    /// holding only the most recently created client.
    /// </summary>
    public class ApiServices
    {
        /// <summary>
        /// Reassigned at the start of almost every request method, so default headers set by one
        /// call (JWT, Basic, Accept) never carry over into the next call.
        /// </summary>
        HttpClient client;

        /// <summary>
        /// Set from the BELDAREN_API_URL environment variable when it exists, otherwise from the
        /// built-in default. Endpoint paths such as "models/get-models/" are appended with plain
        /// string concatenation, so the value must end with a slash. Being a public field, it can
        /// be changed per instance before calls are made.
        /// </summary>
        public string BaseUrl = Environment.GetEnvironmentVariable("BELDAREN_API_URL") ?? "https://dalite-test.example/api/v1/";
        
        /// <summary>
        /// Login api services
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public async Task<string> TorronixLogin(TorronixUserModel user)
        {
            // Every failure, from network errors to an unparseable body, ends in the catch and
            // returns null. Callers must therefore treat null, "Invalid" and a JSON string as
            // three distinct outcomes.
            try
            {
                // No Authorization header is set, because this call is the one that obtains the
                // user's data. The 30-second timeout makes a stalled server raise an exception,
                // which the catch below handles.
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                var data = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                var url = BaseUrl + "accounts/login/torronix/";
                HttpResponseMessage response = await client.PostAsync(url, data);
                string result = await response.Content.ReadAsStringAsync();

                // Rejection is detected by text in the body rather than by status code, so this
                // check runs before any deserialization and returns the sentinel "Invalid" instead
                // of the body.
                if (result.Contains("Invalid torronix id"))
                {
                    return "Invalid";
                }
                else
                {
                    // Any other body goes to UserResModel, including error bodies of a different
                    // shape. If that throws, the catch returns null. On success the licences list
                    // is published through App.licences before the raw JSON is returned.
                    var userResponse = JsonConvert.DeserializeObject<UserResModel>(result);
                    App.licences = userResponse.licences;
                    
                }
                
                return result;

            }
            catch (Exception ex)
            { 
                Debug.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the file at App.TorronixLogFilePath as multipart form data together with user,
        /// workshop, date and time fields. Returns the parsed server reply only for 200 or 201, and
        /// null for every other status or error.
        /// </summary>
        public async Task<LogFileResponseModel> UploadLogFile(int UserId,int WorkshopId,string MId)
        {
            // Starts as null and is assigned only on an accepted status, so both the non-success
            // path and the catch hand back null.
            LogFileResponseModel data = null;
            HttpResponseMessage response = new HttpResponseMessage();
            try
            {
                // FileShare.ReadWrite lets the upload open the log even while another writer still
                // has it open; without it the open could fail with a sharing violation.
                using (FileStream fs = System.IO.File.Open(App.TorronixLogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var multiContent = new MultipartFormDataContent();
                    // Serializing an int with JsonConvert gives its plain decimal text, so a
                    // UserId of 42 is sent as the form value 42.
                    string jsonuser = JsonConvert.SerializeObject(UserId);
                    string jsonworkshop = JsonConvert.SerializeObject(WorkshopId);
                    // Date and time are taken from the device clock in local time. With "hh:mm
                    // tt", a time of 14:05 is sent as "02:05 PM".
                    var date = DateTime.Now.ToString("dd/MM/yyyy");
                    var time = DateTime.Now.ToString("hh:mm tt");

                    // MId is passed through as plain text without JSON encoding, unlike the two
                    // numeric ids.
                    var m_id = new StringContent(MId);
                    var gen_date = new StringContent(date);
                    var gen_time = new StringContent(time);
                    var userid = new StringContent(jsonuser);
                    var workshopid = new StringContent(jsonworkshop);
                    var status = new StringContent("active");

                    // These form-field names are the keys the server reads; renaming any of them
                    // changes the request contract.
                    multiContent.Add(m_id, "user_m_id");
                    multiContent.Add(userid, "user_id");
                    multiContent.Add(workshopid, "workshop");
                    multiContent.Add(gen_date, "date");
                    multiContent.Add(gen_time, "time");
                    // The part name is wrapped in literal quotes so the Content-Disposition header
                    // carries it quoted. The full local path is given as the file name.
                    multiContent.Add(new StreamContent(fs), "\"logfile_file\"", App.TorronixLogFilePath);
                    client = new HttpClient();
                    // The Authorization header uses the scheme "JWT" with the app-wide token; a
                    // missing or expired App.JwtToken shows up as a non-success status, so the
                    // method returns null.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                    client.DefaultRequestHeaders.Accept.Add(
                 new MediaTypeWithQualityHeaderValue("application/json"));
                    var url = BaseUrl + "logfiles/logfiles-create/";
                    // The upload is awaited synchronously inside the using block, so the file
                    // stream stays open until the whole body has been sent.
                    response = client.PostAsync(url, multiContent).Result;
                    string result = response.Content.ReadAsStringAsync().Result;
                    // Only 200 and 201 count as success; any other status leaves data null even
                    // when the body holds a readable error.
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                    {
                        data = JsonConvert.DeserializeObject<LogFileResponseModel>(result);
                    }
                }

                return data;
            }
            catch (Exception ex)
            {
                return data;
            }
        }
        /// <summary>
        /// method to get Job cards for list from the server
        /// </summary>
        /// <returns></returns>
        public async Task<List<JobCardSession>> GetJobCard(string token)
        {
            // Serves as both an online fetch and an offline fallback. A 200 refreshes the cache,
            // while any other status or exception falls back to the last cached list.
            try
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                // The token comes from the caller rather than App.JwtToken, so callers decide
                // which credential is used.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);
                string apiUrl = BaseUrl + "analyze/new/my-job-card/";
                var httpResponse = await client.GetAsync(apiUrl);
                var responseJson = httpResponse.Content.ReadAsStringAsync().Result;
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    //--------save last call data
                    Preferences.Set("JobCardList", responseJson);
                    var jobCards = JsonConvert.DeserializeObject<List<JobCardSession>>(responseJson);
                    // A copy of the body is also written out through GdService under the "JobCard"
                    // label, in addition to the Preferences cache.
                    GdService.CreateLogTextFile(responseJson, "JobCard");
                    App.IsOffline = false;

                    return jobCards;
                }
                else
                {
                    // A non-200 reply still counts as online, because the server answered; only
                    // the catch path leaves App.IsOffline unchanged.
                    App.IsOffline = false;
                    string _lastcall = Xamarin.Essentials.Preferences.Get("JobCardList", "");
                    // With an empty cache, as on a first run, there is nothing to fall back on and
                    // the caller gets null.
                    if (string.IsNullOrEmpty(_lastcall))
                        return null;
                    return JsonConvert.DeserializeObject<List<JobCardSession>>(_lastcall);
                }
            }
            catch (Exception ex)
            {
                // Reached on network errors, timeouts or a body that fails to parse. The cache is
                // used the same way, but App.IsOffline is not touched here.
                string _lastcall = Xamarin.Essentials.Preferences.Get("JobCardList", "");
                if (string.IsNullOrEmpty(_lastcall))
                    return null;
                return JsonConvert.DeserializeObject<List<JobCardSession>>(_lastcall);
            }
        }

        /// <summary>
        /// method to get all models list from the server
        /// </summary>
        /// <returns></returns>
        public async Task<List<ModelNameClass>> GetModel(string token)
        {
            // Created before the try, so the catch can return whatever entries were collected
            // before a failure: possibly an empty list, never null.
            List<ModelNameClass> modelList = new List<ModelNameClass>();
            try
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);
                var url = BaseUrl + "models/get-models/";
                HttpResponseMessage response = await client.GetAsync(url);
                string responseMessage = await response.Content.ReadAsStringAsync();
                // The cache under "ModelList" is updated only on success, but parsing below runs
                // whatever the status. GetAllModel also writes this key with a differently shaped
                // body, so whichever method ran last decides what the key holds.
                if (response.IsSuccessStatusCode)
                    Preferences.Set("ModelList", responseMessage);

                var allModelsRoot = JsonConvert.DeserializeObject<AllModelsRoot>(responseMessage);
                for (int i = 0; i < allModelsRoot.results.Count; i++)
                {
                    // Keeps only models whose lower-cased name contains "mde", "vo" or "vde". For
                    // example, "XVO-12" becomes "xvo-12", which contains "vo", so it is kept.
                    // Matches can occur anywhere inside the name.
                    if (allModelsRoot.results[i].name.ToLower().Contains("mde") || allModelsRoot.results[i].name.ToLower().Contains("vo") || allModelsRoot.results[i].name.ToLower().Contains("vde"))
                    {
                        modelList.Add(new ModelNameClass()
                        {
                            id = allModelsRoot.results[i].id,
                            ModelName = allModelsRoot.results[i].name,
                            SubMadelId = allModelsRoot.results[i].sub_models.FirstOrDefault()?.id ?? 0
                        });
                    }
                }
                return modelList;
            }
            catch (Exception ex)
            {
                return modelList;
            }
        }

        /// <summary>
        /// method to get all models list from the server
        /// </summary>
        /// <returns></returns>
        public async Task<Dictionary<string, ModelListModel>> GetAllModel(string token)
        {
            try
            {
                // Expects a top-level "models" object whose keys become the dictionary keys, each
                // value mapped to ModelListModel.
                var modelList = new Dictionary<string, ModelListModel>();
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);
                var url = BaseUrl + "oem/get-models-dtc/";
                HttpResponseMessage response = await client.GetAsync(url);
                // Parsed as dynamic, so a body without "models" makes the member access throw, and
                // the catch returns null.
                string responseMessage = response.Content.ReadAsStringAsync().Result;
                dynamic data = JsonConvert.DeserializeObject<dynamic>(responseMessage);
                // Unlike GetModel, this writes "ModelList" whatever the status, and it does so
                // before conversion, so an error body can replace a good cached copy.
                Preferences.Set("ModelList", responseMessage);
                return data.models.ToObject<Dictionary<string, ModelListModel>>();
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// method to get all dtc datasets from the server
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetDTC(string token)
        {
            // Used only for its side effect of caching. The returned "" does not tell the caller
            // whether the cache was updated.
            try
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);
                string apiUrl = BaseUrl + "oem/get-dtc/";
                var httpResponse = await client.GetAsync(apiUrl);
                var responseJson = await httpResponse.Content.ReadAsStringAsync();
                // The cache under "DtcDatasets" is written only for a success status; otherwise
                // the previous copy stays.
                if (httpResponse.IsSuccessStatusCode)
                    Preferences.Set("DtcDatasets", responseJson);
                return "";
            }
            catch (Exception ex)
            {
                // On exceptions an alert is shown and null is returned, which is the only result
                // that separates failure from the "" path.
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                return null;
            }
        }

        /// <summary>
        /// method to get all pid datasets from the server
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetPID(string token)
        {
            // Same pattern as GetDTC, caching the PID dataset response under "PidDatasets".
            try
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);
                string apiUrl = BaseUrl + "datasets/get-pid-datasets/";
                var httpResponse = await client.GetAsync(apiUrl);
                var responseJson = await httpResponse.Content.ReadAsStringAsync();
                // An unsuccessful status still returns "", with the earlier cache left unchanged.
                if (httpResponse.IsSuccessStatusCode)
                    Preferences.Set("PidDatasets", responseJson);
                return "";
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                return null;
            }
        }

        /// <summary>
        /// method to get all vehicle parameters from the server
        /// </summary>
        /// <returns></returns>
        public async Task<VehicleParaRootModel> GetVehicleParameters()
        {
            // The model is created up front so that every path returns an object whose message
            // explains the outcome: "success", a status name, "status : body", or an exception
            // message.
            VehicleParaRootModel result = new VehicleParaRootModel();
            string responseData = string.Empty;

            try
            {
                client = new HttpClient();
                // No timeout is set here, so HttpClient's default applies; App.JwtToken must
                // already be set.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                string url = BaseUrl + "datasets/get-vehicle-parameter-list/";
                var response = await client.GetAsync(url);

                responseData = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    // After a successful parse, message is set to "success", which callers can
                    // compare against. If the body deserializes to null, this assignment throws
                    // and the catch runs against the earlier empty model.
                    result = JsonConvert.DeserializeObject<VehicleParaRootModel>(responseData);
                    result.message = "success";
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError || response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    result.message = response.StatusCode.ToString();
                }
                else
                {
                    result.message = string.Format("{0} : {1}", response.StatusCode, responseData);
                }
                return result;
            }
            catch (Exception ex)
            {
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// method to get the Battery Analyzer data from the server
        /// </summary>
        /// <returns></returns>
        public async Task<BAPreCondModel> GetBAPrecondition()
        {
            // Follows the same message pattern as GetVehicleParameters for the vehicle health test
            // dataset.
            BAPreCondModel result = new BAPreCondModel();
            string responseData = string.Empty;

            try
            {
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                string url = BaseUrl + "datasets/get-vehicle-health-test/";
                var response = await client.GetAsync(url);

                responseData = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<BAPreCondModel>(responseData);
                    result.message = "success";
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError || response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    result.message = response.StatusCode.ToString();
                }
                else
                {
                    result.message = string.Format("{0} : {1}", response.StatusCode, responseData);
                }
                return result;
            }
            catch (Exception ex)
            {
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// method to get the Battery Analyzer data from the server
        /// </summary>
        /// <returns></returns>
        public async Task<BAHistoryModel> GetBAHistory(string JobCardId)
        {
            // Follows the same message pattern, requesting battery analyzer data for one session.
            BAHistoryModel result = new BAHistoryModel();
            string responseData = string.Empty;

            try
            {
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                // JobCardId is appended to the query string without escaping, so it must already
                // be URL-safe.
                string url = BaseUrl + "analyze/battery-analyzer-data/?session=" + JobCardId;
                var response = await client.GetAsync(url);

                responseData = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<BAHistoryModel>(responseData);
                    result.message = "success";
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError || response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    result.message = response.StatusCode.ToString();
                }
                else
                {
                    result.message = string.Format("{0} : {1}", response.StatusCode, responseData);
                }
                return result;
            }
            catch (Exception ex)
            {
                result.message = ex.Message;
                return result;
            }
        }
        
        /// <summary>
        /// Method to send the details of the jobcard to the server
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<MainResultClass> SendJobCard(SendJobcardData model)
        {
            // On any HTTP reply the result holds exactly one of SameJobcard or CreateJobcard. On
            // an exception it switches to a locally built offline job card.
            MainResultClass mainResultClass = new MainResultClass();
            try
            {
                client = new HttpClient();
                string jsonMsg = JsonConvert.SerializeObject(model);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                var data = new StringContent(jsonMsg, Encoding.UTF8, "application/json");
                string apiUrl = BaseUrl + "analyze/job-card/";
                var httpResponse = await client.PostAsync(apiUrl, data);
                var responseJson = httpResponse.Content.ReadAsStringAsync().Result;

                // A 400 is read as the server reporting an existing job card and is parsed as
                // SameJobcard. Every other status, including server errors, is parsed as a newly
                // created JobcardModel.
                if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    var sameJobcard = JsonConvert.DeserializeObject<SameJobcard>(responseJson);
                    mainResultClass.SameJobcard = sameJobcard;
                    mainResultClass.CreateJobcard = null;
                }
                else
                {
                    var createdJobcard = JsonConvert.DeserializeObject<JobcardModel>(responseJson);
                    mainResultClass.SameJobcard = null;
                    mainResultClass.CreateJobcard = createdJobcard;

                }
                // Any HTTP reply, whatever its status, marks the app as online.
                App.IsOffline = false;
                return mainResultClass;

            }
            catch (Exception ex)
            {
                // The offline branch copies the caller's model into CreateJobcard and adds one
                // synthetic open session to it. If any step fails, the inner catch returns null.
                try
                {
                    //Offline workflows to start
                    #region Offline Data
                    mainResultClass.CreateJobcard.chasis_id = model.chasis_id;
                    mainResultClass.CreateJobcard.complaints = model.complaints;
                    mainResultClass.CreateJobcard.created = DateTime.Now;
                    mainResultClass.CreateJobcard.status = "new";
                    // Convert.ToInt32 throws on text that is not a number, which sends control to
                    // the inner catch.
                    mainResultClass.CreateJobcard.km_covered = Convert.ToInt32(model.km_covered);
                    mainResultClass.CreateJobcard.registration_no = model.registration_no;
                    mainResultClass.CreateJobcard.job_card_session.Add(new JobCardSession
                    {
                        automated_session = null,
                        device = null,
                        device_dongle = null,
                        end_date = null,
                        id = string.Empty,
                        job_card = new JobCard(),
                        job_card_remote_session = null,
                        session_id = $"valretra/gen/{DateTime.Now.ToString("yyyy-MM-dd")}/{model.job_card_name}/123456",
                        session_type = "regular",
                        source = "gen",
                        start_date = DateTime.Now,
                        status = "open",
                        user = null,
                        vehicle_model = new VehicleModel
                        {
                            model_year = null,
                            name = model.model,
                            sub_models = null,
                            parent = new Parent()
                            {
                                model_year = "",
                                name = model.model,
                                parent = ""
                            }
                        }
                    });
                    // Setting App.IsOffline here tells the rest of the app that this job card
                    // exists only on the device.
                    App.IsOffline = true;
                    #endregion

                    // Only the first session is saved, and it is stored under
                    // "Created_local_jobcard" through the platform ILocalData service, so a later
                    // offline save replaces the earlier one.
                    var Now_jobcard_storedata = JsonConvert.SerializeObject(mainResultClass.CreateJobcard.job_card_session[0]);

                    await DependencyService.Get<ILocalData>().SaveLocalData("Created_local_jobcard", Now_jobcard_storedata);

                    return mainResultClass;
                }
                catch (Exception offlineEx)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// method to Create new session
        /// </summary>
        /// <param name="token"></param>
        /// <param name="jobCardId"></param>
        /// <returns></returns>
        public async Task<ResCreateSessionModel> CreateNewSessionJobCard(string token, string jobCardId)
        {
            // Despite its name, this sends a GET to the job card's session path and returns the
            // parsed reply. Errors raise an alert and return null.
            try
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);
                // jobCardId is concatenated directly into the path, so it must not contain slashes
                // or characters that need escaping.
                var response = client.GetAsync(BaseUrl + "analyze/job-card/" + jobCardId + "/job-card-session/").Result;

                var result = response.Content.ReadAsStringAsync().Result;

                return JsonConvert.DeserializeObject<ResCreateSessionModel>(result);

            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                return null;
            }
        }

        /// <summary>
        /// method to uploading DTC records
        /// </summary>
        /// <param name="model"></param>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public async Task<ResDtcModel> UploadingDTCRecords(DtcModel model, string sessionId)
        {
            // Before contacting the backend, checks that a public host answers on port 80 within
            // 5000 ms. If it does not, null is returned with no alert, which callers cannot tell
            // apart from the exception result except by the dialog.
            try
            {
                if (await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000))
                {
                    client = new HttpClient();
                    client.Timeout = TimeSpan.FromSeconds(30);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                    var data = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                    var url = BaseUrl + "analyze/job-card-session/" + sessionId + "/dtc-record/";
                    var response = await client.PostAsync(url, data);
                    // The body is parsed whatever the status, so an error reply may yield a
                    // ResDtcModel with unset fields rather than null.
                    var result = response.Content.ReadAsStringAsync().Result;

                    return JsonConvert.DeserializeObject<ResDtcModel>(result);
                }
                else return null;
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                return null;
            }
        }

        ///ClearDtc
        /// <summary>
        /// method to Clear DTC
        /// </summary>
        /// <param name="model"></param>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public async Task<Dtc> ClearDtc(ClearDtc model, string sessionId)
        {
            // Same reachability gate and error handling as UploadingDTCRecords, posting to the
            // session's clear-record endpoint.
            try
            {
                if (await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000))
                {


                    client = new HttpClient();
                    client.Timeout = TimeSpan.FromSeconds(30);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                    var data = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                    var url = BaseUrl + "analyze/job-card-session/" + sessionId + "/clear-record/";
                    var response = client.PostAsync(url, data).Result;
                    var result = response.Content.ReadAsStringAsync().Result;

                    return JsonConvert.DeserializeObject<Dtc>(result);
                }
                else return null;
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                return null;
            }
        }

        /// <summary>
        /// method to PID Snapshot
        /// </summary>
        /// <param name="model"></param>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public async Task<ResPidSnapshot> PIDSnapshot(List<PIDSnapshotModel> model, string sessionId)
        {
            // Same reachability gate as the DTC upload. The list is sent wrapped in an object
            // rather than as a bare array.
            try
            {

                if (await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000))
                {
                    client = new HttpClient();
                    client.Timeout = TimeSpan.FromSeconds(30);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                    // The wrapper is built by string concatenation, so two items yield
                    // {"pid_snapshot":[{...},{...}]}; an empty list yields {"pid_snapshot":[]}.
                    string Request_mainjson = "{\"pid_snapshot\":" + JsonConvert.SerializeObject(model) + "}";
                    var data = new StringContent(Request_mainjson, Encoding.UTF8, "application/json");
                    var url = BaseUrl + "analyze/job-card-session/" + sessionId + "/pid-snapshot-record/";
                    var response = client.PostAsync(url, data).Result;
                    var result = response.Content.ReadAsStringAsync().Result;

                    return JsonConvert.DeserializeObject<ResPidSnapshot>(result);
                }
                else return null;
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                return null;
            }
        }

        /// <summary>
        /// method to PIDWriteRecords
        /// </summary>
        /// <param name="model"></param>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public async Task<ResPidWriteRecord> PIDWriteRecords(PidWriteRecordMainRoot model, string sessionId)
        {
            // Has no reachability check and no wrapper: the model is serialized as it stands and
            // the reply is parsed whatever the status.
            try
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                var data = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var url = BaseUrl + "analyze/job-card-session/" + sessionId + "/pid-write-record/";
                var response = client.PostAsync(url, data).Result;
                var result = response.Content.ReadAsStringAsync().Result;

                return JsonConvert.DeserializeObject<ResPidWriteRecord>(result);
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                return null;
            }
        }

        /// <summary>
        /// method to PIDLiveRecords
        /// </summary>
        /// <param name="model"></param>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public async Task<string> PIDLiveRecords(List<PidLive> model, string sessionId)
        {
            // Wraps the list under "pid_live" after the same reachability check. Every path
            // returns null, so callers cannot learn the outcome from the return value.
            try
            {
                if (await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000))
                {
                    client = new HttpClient();
                    client.Timeout = TimeSpan.FromSeconds(30);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                    string Request_mainjson = "{\"pid_live\" : " + JsonConvert.SerializeObject(model) + "}";
                    var data = new StringContent(Request_mainjson, Encoding.UTF8, "application/json");
                    var url = BaseUrl + "analyze/job-card-session/" + sessionId + "/pid-live-record/";
                    var response = await client.PostAsync(url, data);
                    var result = response.Content.ReadAsStringAsync().Result;

                    return null;
                }
                else return null;
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                return null;
            }
        }

        /// <summary>
        /// method to flash_record
        /// </summary>
        /// <param name="FR"></param>
        /// <param name="token"></param>
        /// <param name="sessionId"></param>
        public async void flash_record(List<FlashRecord> FR, string token, string sessionId)
        {
            // Being async void, callers cannot await this or observe its completion; failures
            // surface only as an alert dialog.
            try
            {
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);

                // A list with exactly one record is sent as a single JSON object, while any other
                // count is sent as an array. A null list gives a count of null, which is not 1, so
                // the body becomes "null".
                string Request_mainjson = FR?.Count == 1 ? JsonConvert.SerializeObject(FR[0]) : JsonConvert.SerializeObject(FR);

                var data = new StringContent(Request_mainjson, Encoding.UTF8, "application/json");

                var url = BaseUrl + "analyze/job-card-session/" + sessionId + "/flash-record/";
                var response = client.PostAsync(url, data).Result;
                var result = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
            }
        }

        /// <summary>
        /// method to Close Session
        /// </summary>
        /// <param name="model"></param>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public async Task<ResCloseSession> CloseSession(CloseSession model, string sessionId)
        {
            // Closes the session with a PUT and returns the parsed reply. Errors raise an alert
            // and return null.
            try
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                var data = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var url = BaseUrl + "analyze/job-card-session/" + sessionId + "/close-session/";

                HttpResponseMessage response = client.PutAsync(url, data).Result;
                var result = response.Content.ReadAsStringAsync().Result;

                return JsonConvert.DeserializeObject<ResCloseSession>(result);
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                return null;
            }
        }

        /// <summary>
        /// method to Check the job card is used or not
        /// </summary>
        /// <param name="token"></param>
        /// <param name="JobCardNumber"></param>
        /// <returns></returns>
        public async Task<CheckJobCardModel> CheckJobCard(string token, string JobCardNumber)
        {
            // Queries an external approvals service instead of BaseUrl, authenticating with a
            // Basic header rather than a JWT.
            try
            {
                string stringCredentials = string.Format("{0}:{1}", "YOUR_USERNAME", "YOUR_PASSWORD");

                // Basic authentication sends the "user:password" pair as UTF-8 bytes encoded in
                // Base64, following the standard HTTP scheme.
                var bytes = Encoding.UTF8.GetBytes(stringCredentials);
                var authHeaderValue = Convert.ToBase64String(bytes);

                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authHeaderValue);

                // The job card number sits inside single quotes in the OData key, so embedded
                // quotes are doubled before URI escaping. For example, AB'1 becomes AB''1 and then
                // AB%27%271. A null number becomes an empty key, and $format=json asks for a JSON
                // reply.
                string url = (Environment.GetEnvironmentVariable("BELDAREN_APPROVALS_URL") ?? "https://approvals.example") + "/sap/opu/odata/sap/ZODATA_FIR_SRV/ES_HEADER(JobCrd='" + Uri.EscapeDataString((JobCardNumber ?? string.Empty).Replace("'", "''")) + "')?&$format=json";

                var response = client.GetAsync(url).Result;

                var result = response.Content.ReadAsStringAsync().Result;

                return JsonConvert.DeserializeObject<CheckJobCardModel>(result);
            }
            catch (Exception ex)
            {
                // The alert includes the stack trace as well as the message, so the user sees the
                // full exception details.
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message + "\n\n" + ex.StackTrace, "Alert", "OK");
                return null;
            }
        }

        /// <summary>
        /// method to Check the job card is used or not
        /// </summary>
        /// <param name="token"></param>
        /// <param name="JobCardNumber"></param>
        /// <returns></returns>
        public async Task<List<JobcardModelSecond>> CheckJobCardSecondAPI(string token, string JobCardNumber)
        {
            // Calls a separate ticket service whose host can be overridden through
            // BELDAREN_TICKETS_URL. The number is URI-escaped into the path, and any failure
            // returns null silently, without an alert.
            try
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);

                string url = (Environment.GetEnvironmentVariable("BELDAREN_TICKETS_URL") ?? "http://tickets.example:8082") + "/Api/Ticket/" + Uri.EscapeDataString(JobCardNumber ?? string.Empty) + "?Username=service.user@mail.example&password=YOUR_PASSWORD";

                var response = client.GetAsync(url).Result;

                var result = response.Content.ReadAsStringAsync().Result;

                return JsonConvert.DeserializeObject<List<JobcardModelSecond>>(result);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// method to Check the job card is used or not
        /// </summary>
        /// <param name="token"></param>
        /// <param name="JobCardNumber"></param>
        /// <returns></returns>
        public async Task<List<ExistJobCardResult>> GetExistJobCard(string token, string JobCardNumber)
        {
            try
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);
                // Looks up job cards by name through a query parameter. The escaped name means
                // spaces or ampersands in the number do not break the query.
                string existurl = BaseUrl + "analyze/job-card/?job_card_name=" + Uri.EscapeDataString(JobCardNumber ?? string.Empty);
                var response = await client.GetAsync(existurl);
                var result = response.Content.ReadAsStringAsync().Result;
                ExistJobCard existJobCard = JsonConvert.DeserializeObject<ExistJobCard>(result);
                // Only the results list is returned. A body without it gives null, and a body that
                // fails to parse goes to the alert in the catch.
                return existJobCard.results;

            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message + "\n\n" + ex.StackTrace, "Alert", "OK");
                return null;
            }
        }



        /// <summary>
        /// method to Create new session
        /// </summary>
        /// <param name="postJobCardSession"></param>
        /// <param name="token"></param>
        /// <param name="JobCardId"></param>
        /// <returns></returns>
        public async Task<Result> PostJobCardSession(PostJobCardSession postJobCardSession, string token, string JobCardId)
        {
            try
            {

                // POSTs a new session under the given job card, where CreateNewSessionJobCard uses
                // GET on the same path, and parses the reply as Result whatever the status.
                string result = string.Empty;
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);
                var data = new StringContent(JsonConvert.SerializeObject(postJobCardSession), Encoding.UTF8, "application/json");
                var url = BaseUrl + "analyze/job-card/" + JobCardId + "/job-card-session/";
                var response = await client.PostAsync(url, data);
                result = response.Content.ReadAsStringAsync().Result;

                return JsonConvert.DeserializeObject<Result>(result);
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message + "\n\n" + ex.StackTrace, "Alert", "OK");
                return null;
            }
        }

        /// <summary>
        /// method to Get Online Expert data from the server
        /// </summary>
        /// <returns></returns>

        public async Task<OnlineExpertModel> GetOnlineExpert(string token)
        {
            try
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);
                // The format=json query parameter requests JSON explicitly. The reply is parsed as
                // OnlineExpertModel whatever the status.
                var url = BaseUrl + "user/online-expert-users/?format=json";
                var response = await client.GetAsync(url);
                var result = response.Content.ReadAsStringAsync().Result;

                return JsonConvert.DeserializeObject<OnlineExpertModel>(result);
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                return null;
            }
        }

        /// <summary>
        /// method to create remote job card
        /// </summary>
        /// <param name="model"></param>
        /// <param name="session_id"></param>
        /// <returns></returns>
        public async Task<MainResponseModel> CreateRemoteJobCard(RemoteJobCardModel model, string session_id)
        {
            try
            {
                // Like SendJobCard, a 400 is read as a duplicate. The status string is "Already
                // Exist" or "New", so callers comparing these exact strings depend on them staying
                // the same.
                MainResponseModel mainResponseModel = new MainResponseModel();
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                var _json = JsonConvert.SerializeObject(model);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                var data = new StringContent(_json, Encoding.UTF8, "application/json");
                // Posts to the session's remote-session collection using App.JwtToken rather than
                // a token argument.
                string url = BaseUrl + "analyze/job-card-session/" + session_id + "/remote-session/";
                var response = client.PostAsync(url, data).Result;
                var result = response.Content.ReadAsStringAsync().Result;

                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var badRequestResponseModel = JsonConvert.DeserializeObject<BadRequestResponseModel>(result);
                    mainResponseModel.status = "Already Exist";
                    mainResponseModel.badRequestResponseModel = badRequestResponseModel;
                }
                else
                {
                    var newRequestResponseModel = JsonConvert.DeserializeObject<ResponseJobCardModel>(result);
                    mainResponseModel.status = "New";
                    mainResponseModel.NewRequestResponseModel = newRequestResponseModel;
                }

                return mainResponseModel;
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                return null;
            }
        }

        /// <summary>
        /// method to Diagnostic service
        /// </summary>
        /// <param name="RDiagnostic"></param>
        /// <returns></returns>
        public async Task<string> DiagnosticService(NeedHelpPostModel RDiagnostic)
        {
            // Posts to the diagnostics service, whose host comes from BELDAREN_DIAGNOSTICS_URL
            // when set, with no Authorization header.
            try
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                var data = new StringContent(JsonConvert.SerializeObject(RDiagnostic), Encoding.UTF8, "application/json");
                string url = (Environment.GetEnvironmentVariable("BELDAREN_DIAGNOSTICS_URL") ?? "https://diagnostics.example") + "/diagnosticservice";
                var response = client.PostAsync(url, data).Result;
                return response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                // On failure the exception message is returned in place of the body, so callers
                // receive text in both cases and cannot tell them apart by type.
                return ex.Message;
            }
        }

        /// <summary>
        /// method to update remote job card
        /// </summary>
        /// <param name="model"></param>
        /// <param name="session_id"></param>
        /// <param name="remote_session_id"></param>
        /// <returns></returns>
        public async Task<ResponseJobCardModel> UpdateRemoteJobCard(RemoteJobCardModel model, string session_id, string remote_session_id)
        {
            try
            {
                MainResultClass mainResultClass = new MainResultClass();
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                string _json = JsonConvert.SerializeObject(model);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                var data = new StringContent(_json, Encoding.UTF8, "application/json");
                // Targets one remote session through both ids in the path, and the trailing slash
                // is kept. The update uses PUT.
                string url = BaseUrl + "analyze/job-card-session/" + session_id + "/remote-session/" + remote_session_id + "/";
                var response = client.PutAsync(url, data).Result;
                string result = response.Content.ReadAsStringAsync().Result;

                return JsonConvert.DeserializeObject<ResponseJobCardModel>(result);
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
                return null;
            }
        }

        //Reading json data from Assembly
        public string ReadTextFile(string FileName)
        {
            // Reads an embedded resource named "BeldaRen.JsonFiles." plus FileName, where FileName
            // must include the extension as it appears in the resource name.
            try
            {
                var path = GetType().Assembly.GetManifestResourceStream("BeldaRen.JsonFiles." + FileName);
                string data = "";
                // A missing resource makes GetManifestResourceStream return null, so the
                // StreamReader constructor throws and the catch returns "". An empty string
                // therefore means either not found or an empty file.
                using (var reader = new System.IO.StreamReader(path))
                {
                    data = reader.ReadToEnd();
                }

                return data;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        //Post Support
        public async Task PostSupport(NeedHelpPostModel needHelpPostMOdel, string token)
        {
            // Sends to the same diagnostics endpoint as DiagnosticService but returns nothing. A
            // 200 reply is only written to the console, and any other status is dropped.
            try
            {
                client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(30);
                var data = new StringContent(JsonConvert.SerializeObject(needHelpPostMOdel), Encoding.UTF8, "application/json");
                string url = (Environment.GetEnvironmentVariable("BELDAREN_DIAGNOSTICS_URL") ?? "https://diagnostics.example") + "/diagnosticservice";
                var response = await client.PostAsync(url, data);
                string result = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    System.Console.WriteLine(result);
                }
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, "Alert", "OK");
            }
        }

        /// <summary>
        /// Send battery analyzer data
        /// </summary>
        /// <returns></returns>

        public async Task<BatteryAnalyzerRespModel> SendBatteryAnalyzerData(BatteryAnalyzerPostModel model, string JobCardId)
        {
            // The model is created before the try and returned after it, so every path that
            // completes normally gives the caller a model whose message describes the outcome.
            BatteryAnalyzerRespModel respModel = new BatteryAnalyzerRespModel();

            try
            {
                // When the reachability probe fails, no request is made, and message tells the
                // user to check their connection.
                if (await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com/", 80, 5000))
                {
                    client = new HttpClient();

                    string jsonMsg = JsonConvert.SerializeObject(model);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", App.JwtToken);
                    var data = new StringContent(jsonMsg, Encoding.UTF8, "application/json");
                    string url = BaseUrl + "analyze/job-card-session/" + JobCardId + "/battery-analyzer-record/";

                    var response = client.PostAsync(url, data).Result;

                    var responseData = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {
                        respModel = JsonConvert.DeserializeObject<BatteryAnalyzerRespModel>(responseData);

                        respModel.message = "success";
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        respModel.message = response.StatusCode.ToString();
                    }
                    else
                    {
                        respModel.message = string.Format("{0} : {1}", response.StatusCode, responseData);
                    }
                }
                else
                {
                    respModel.message = "Please check your internet connection";
                }
            }
            catch (Exception ex)
            {
                // The method name is prefixed to the message so the text shows which call failed.
                respModel.message = "Exception @SendBatteryAnalyzerData()\n" + ex.Message;
            }
            return respModel;
        }

        /// <summary>
        /// pid_snapshot_record
        /// </summary>
        /// <param name="SR"></param>
        /// <param name="token"></param>
        /// <param name="JobCardId"></param>
        /// <returns></returns>
        public bool pid_snapshot_record(List<snapshot_record> SR, string token, string JobCardId)
        {
            // Runs synchronously and reports success as a bool: only 201 Created counts, so a 200
            // reply returns false.
            try
            {
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);
                // The list is wrapped in a pid_snapshot_record object, which gives the same JSON
                // shape that PIDSnapshot builds by string concatenation.
                var pid_snapshotrecord = new pid_snapshot_record
                {
                    pid_snapshot = SR
                };
                string mainjson = JsonConvert.SerializeObject(pid_snapshotrecord);
                var data = new StringContent(mainjson, Encoding.UTF8, "application/json");

                var url = BaseUrl + "analyze/job-card-session/" + JobCardId + "/pid-snapshot-record/";
                var response = client.PostAsync(url, data).Result;
                string result = response.Content.ReadAsStringAsync().Result;
                System.Console.WriteLine("SNAPSHOT RESPONSE " + result);
                if (response.StatusCode == HttpStatusCode.Created)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.StackTrace, "Alert", "OK");
                return false;
            }
        }

        /// <summary>
        /// pid_live_record
        /// </summary>
        /// <param name="PLR"></param>
        /// <param name="token"></param>
        /// <param name="JobCardId"></param>
        /// <returns></returns>
        public bool pid_live_record(List<PIDLiveRecord> PLR, string token, string JobCardId)
        {
            // Reports false only for 400 or an exception. Any other status, including server
            // errors, returns true.
            try
            {
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);
                // Removes the first and last characters of the serialized array, which are its
                // brackets. A one-record list [{...}] becomes the lone object {...}, and an empty
                // list [] becomes an empty body.
                string mainjson = JsonConvert.SerializeObject(PLR).Substring(1);
                mainjson = mainjson.Substring(0, mainjson.Length - 1);
                var data = new StringContent(mainjson, Encoding.UTF8, "application/json");

                var url = BaseUrl + "analyze/job-card-session/" + JobCardId + "/pid-live-record/";
                var response = client.PostAsync(url, data).Result;
                string result = response.Content.ReadAsStringAsync().Result;
                System.Console.WriteLine("RECORD RESPONSE " + result);

                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.StackTrace, "Alert", "OK");
                return false;
            }
        }
    }
}
