/*
 * Wraps the calls this app makes to its backend and writes the results into local stores, shared
 * static holders and saved preferences. Most methods share one shape. Each builds a fresh
 * RestClient, sends the caller's bearer token and parses the body with Newtonsoft.Json on a 200.
 * On a 401 it calls ResignIn, re-reads the new token from Preferences key "token" and calls itself
 * once with resignedIn set to true. A second 401 therefore ends the chain instead of looping.
 * ResignIn is the shared recovery path: when it cannot get a token, it clears the saved
 * credentials it checks and replaces the app's main page.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using RestSharp;
using EvveLin.Models;
using Newtonsoft.Json;
using Microsoft.Maui.Controls;
using Preferences = Microsoft.Maui.Storage.Preferences;
using SecureStorage = Microsoft.Maui.Storage.SecureStorage;
using System.Net;

namespace EvveLin.Services
{
    /// <summary>
    /// Holds no state of its own beyond BaseUrl. The token, email, business and branding values
    /// passed between these methods live in Preferences, SecureStorage, StaticData and Branding.
    /// </summary>
    public static class Communications
    {
        /// <summary>
        /// The backend's address; every request, the token included, goes to it.
        /// </summary>
        public static string BaseUrl { get; set; } = "https://backend.example";

        /// <summary>
        /// Fetches the site list and replaces the contents of SiteDataStore with it, returning
        /// true. Other statuses give false. If the first attempt gets a 401 and ResignIn succeeds,
        /// the retry runs with resignedIn true. A second 401 then returns false without signing in
        /// again.
        /// </summary>
        public static async Task<bool> getSites(string token, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/sites", Method.Get);

            request.AddHeader("Authorization", "Bearer " + token);
            // Unlike the other requests here, this one sends a fixed Cookie header alongside the
            // bearer token.
            request.AddHeader("Cookie", "<SESSION_COOKIE>");

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                string res = response.Content;
                var sites = JsonConvert.DeserializeObject<List<Site>>(res);
                // The store is emptied before the new sites are added, so it holds only the latest
                // answer and no duplicates from earlier calls.
                await SiteDataStore.ClearItems(false);
                foreach (var x in sites)
                {
                    await SiteDataStore.AddItemAsync(x);
                }
                return true;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Short-circuit order matters. When resignedIn is already true, ResignIn is not
                // called at all, which limits each call chain to one re-sign-in.
                if (resignedIn || !await ResignIn()) return false;
                // The parameter still holds the rejected token. ResignIn saves the fresh one under
                // "token", so it is read back from there before retrying.
                token = Preferences.Get("token", "");
                return await getSites(token, true);
            }

            return false;
        }

        /// <summary>
        /// Has three outcomes: true when the buttons were stored, null on a 400 and false for any
        /// other failure. Callers can therefore tell a rejected site id apart from an error.
        /// </summary>
        public static async Task<bool?> getButtons(string token, int siteId, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/buttons", Method.Post);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + token);
            // Built by concatenation; siteId 7 gives the body  { "siteId": 7}.
            string body = " { \"siteId\": " + siteId + "}";
            request.AddStringBody(body, DataFormat.Json);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The button store is emptied and refilled with the full list, so buttons from a
                // previously loaded site do not linger.
                var responseObj = JsonConvert.DeserializeObject<List<Models.Button>>(response.Content);
                ButtonDataStore.ClearItems();
                foreach (var x in responseObj)
                {
                    await ButtonDataStore.AddItemAsync(x);
                }
                return true;
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                return null;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return false;
                token = Preferences.Get("token", "");
                return await getButtons(token, siteId, true);
            }
            return false;
        }

        /// <summary>
        /// Asks the backend to act on one button, sending the member's position and the device guid
        /// saved in Preferences. The Key of the result is true only on a 200, with the parsed body
        /// as a dynamic Value. Every failure returns (false, null). Latitude and longitude default
        /// to 0 when the caller has no position.
        /// </summary>
        public static async Task<KeyValuePair<bool, dynamic>> openGate(string token, int buttonId, double latitude = 0, double longitude = 0, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/button", Method.Post);
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Content-Type", "application/json");
            string guid = Preferences.Get("guid", "");
            // JsonConvert.ToString quotes and escapes the guid and writes the doubles in invariant
            // culture. A latitude of 51.5 becomes 51.5 even on a device whose culture uses a
            // decimal comma.
            var body = "{ \"buttonId\": " + buttonId + ", \"memberLat\": " + JsonConvert.ToString(latitude) + ", \"memberLng\": " + JsonConvert.ToString(longitude) + ", \"guid\": " + JsonConvert.ToString(guid) + " }";
            request.AddStringBody(body, DataFormat.Json);

            var response = await client.ExecuteAsync(request);

            // Statuses other than 200 and 401 are rejected first, so the code after the 401 branch
            // runs only for a 200.
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return new KeyValuePair<bool, dynamic>(false, null);
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return new KeyValuePair<bool, dynamic>(false, null);
                token = Preferences.Get("token", "");
                return await openGate(token, buttonId, latitude, longitude, true);
            }
            // Left as dynamic so callers can read whichever fields the response carries.
            dynamic responseObj = JsonConvert.DeserializeObject<dynamic>(response.Content);
            return new KeyValuePair<bool, dynamic>(true, responseObj);
        }

        /// <summary>
        /// Works like openGate, but posts the scanned tile text under "tileQr" in place of a button
        /// id.
        /// </summary>
        public static async Task<KeyValuePair<bool, dynamic>> qrAccessRequest(string token, string tile, double latitude = 0, double longitude = 0, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/scan", Method.Post);
            string guid = Preferences.Get("guid", "");
            var body = "{ \"tileQr\": " + JsonConvert.ToString(tile) + ", \"memberLat\": " + JsonConvert.ToString(latitude) + ", \"memberLng\": " + JsonConvert.ToString(longitude) + ", \"guid\": " + JsonConvert.ToString(guid) + " }";
            // Adding headers after the body is harmless; nothing is sent until ExecuteAsync.
            request.AddStringBody(body, DataFormat.Json);
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Content-Type", "application/json");

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return new KeyValuePair<bool, dynamic>(false, null);
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return new KeyValuePair<bool, dynamic>(false, null);
                token = Preferences.Get("token", "");
                return await qrAccessRequest(token, tile, latitude, longitude, true);
            }
            dynamic responseObj = JsonConvert.DeserializeObject<dynamic>(response.Content);
            return new KeyValuePair<bool, dynamic>(true, responseObj);
        }

        /// <summary>
        /// Loads the brand colours, logo URL and logo width. Only a 200 whose body has success true
        /// saves each value to Preferences and copies it into Branding. A 200 without success, or
        /// any status other than 401, falls through to the saved values below. On a 401 whose
        /// re-sign-in fails, it returns without touching Branding.
        /// </summary>
        public static async Task getBranding(string token, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/brand", Method.Get);
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                dynamic branding = JsonConvert.DeserializeObject<dynamic>(response.Content);
                // Compared with == true, so a missing or non-true success field skips the update
                // and falls through to the saved values.
                if (branding.success == true)
                {
                    string background_color = branding.background_color;
                    // Each value goes both to Preferences, so the fallback below can restore it on
                    // a later failed load, and to Branding for the current session.
                    Preferences.Set("background_color", background_color);
                    Branding.background_color = background_color;

                    string header_font_color = branding.header_font_color;
                    Preferences.Set("header_font_color", header_font_color);
                    Branding.header_font_color = header_font_color;

                    string body_font_color = branding.body_font_color;
                    Preferences.Set("body_font_color", body_font_color);
                    Branding.body_font_color = body_font_color;

                    string button_background_color = branding.button_background_color;
                    Preferences.Set("button_background_color", button_background_color);
                    Branding.button_background_color = button_background_color;

                    string button_font_color = branding.button_font_color;
                    Preferences.Set("button_font_color", button_font_color);
                    Branding.button_font_color = button_font_color;

                    string logo_url = branding.logo_url;
                    Preferences.Set("logo_url", logo_url);
                    Branding.logo_url = logo_url;

                    string logo_width = branding.logo_width;
                    Preferences.Set("logo_width", logo_width);
                    Branding.logo_width = logo_width;
                    return;
                }
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return;
                token = Preferences.Get("token", "");
                // The retry does its own fallback if it fails, so this branch returns straight
                // away rather than also running the code below.
                await getBranding(token, true);
                return;
            }

            // Restores the last saved branding. When nothing has been saved, the logo fields
            // become empty and the colours take the fixed hex values given here.
            Branding.logo_url = Preferences.Get("logo_url", "");
            Branding.logo_width = Preferences.Get("logo_width", "");
            Branding.background_color = Preferences.Get("background_color", "#F3F3F3");
            Branding.header_font_color = Preferences.Get("header_font_color", "#FF4E02");
            Branding.body_font_color = Preferences.Get("body_font_color", "#1f1f1f");
            Branding.button_background_color = Preferences.Get("button_background_color", "#FF4E02");
            Branding.button_font_color = Preferences.Get("button_font_color", "#FFFFFF");
        }

        /// <summary>
        /// Posts an email, with no bearer token, to get the businesses it belongs to. On a 200 with
        /// success true, it rebuilds StaticData.businesses and returns true if at least one
        /// business came back. A null body, success not true or any other status gives false.
        /// </summary>
        public static async Task<bool> getBusinesses(string email, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/businesses", Method.Post);
            request.AddHeader("Content-Type", "application/json");
            // The email is escaped with JsonConvert.ToString. A fixed client_secret field is sent
            // with it.
            var body = " { \"email\": " + JsonConvert.ToString(email) + ",\"client_secret\":\"<CLIENT_SECRET>\" }";
            request.AddStringBody(body, DataFormat.Json);
            var response = await client.ExecuteAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                dynamic responseObj = JsonConvert.DeserializeObject<dynamic>(response.Content);
                if (responseObj != null && responseObj.success == true)
                {
                    // The list is replaced before the count check, so an empty answer leaves
                    // StaticData.businesses empty rather than still holding the previous results.
                    StaticData.businesses = new List<Business>();
                    if (responseObj.businesses.Count <= 0)
                        return false;
                    foreach (dynamic business in responseObj.businesses)
                    {
                        // The dynamic entries are converted by assignment. An id that cannot
                        // become an int throws here.
                        int id = business.id;
                        string name = business.name;
                        Business biz = new Business(id, name);
                        StaticData.businesses.Add(biz);
                    }
                    return true;
                }
                else
                    return false;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return false;
                // No token is involved in this request, so the retry reuses the same email and
                // only ResignIn's side effects differ.
                return await getBusinesses(email, true);
            }
            else
                return false;
        }
        /// <summary>
        /// Fetches one site's reminders. ReminderDataStore is rebuilt from them, and the same list
        /// is returned to the caller. Any failure gives null.
        /// </summary>
        public static async Task<List<Models.Reminder>> GetReminders(string token, int siteId, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/reminders", Method.Post);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + token);
            // siteId is sent as a JSON number here; siteId 12 gives  { "siteId": 12 }.
            string body = " { \"siteId\": " + siteId.ToString() + " }";
            request.AddStringBody(body, DataFormat.Json);

            var response = await client.ExecuteAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                List<Models.Reminder> responseObj = JsonConvert.DeserializeObject<List<Models.Reminder>>(response.Content);
                // Cleared even when the answer is empty, so a site with no reminders leaves the
                // store empty.
                await ReminderDataStore.ClearAsync();
                if (responseObj.Count > 0)
                {
                    foreach (var x in responseObj)
                    {
                        await ReminderDataStore.AddItemAsync(x);
                    }
                }
                return responseObj;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return null;
                token = Preferences.Get("token", "");
                return await GetReminders(token, siteId, true);
            }
            return null;
        }

        /// <summary>
        /// Posts a scanned code together with a device key and returns the QRType the backend
        /// describes. Non-200 results give null, after one re-sign-in attempt on a 401.
        /// </summary>
        public static async Task<QRType> GetQRType(string token, string qrcode, string appid, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/qrtype", Method.Post);
            request.AddHeader("Authorization", "Bearer " + token);
            string body = " { \"qr\": " + JsonConvert.ToString(qrcode) + ", \"device_key\":" + JsonConvert.ToString(appid) + "}";
            request.AddStringBody(body, DataFormat.Json);

            var response = await client.ExecuteAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                QRType responseObj = JsonConvert.DeserializeObject<QRType>(response.Content);
                return responseObj;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return null;
                token = Preferences.Get("token", "");
                return await GetQRType(token, qrcode, appid, true);
            }
            return null;
        }

        /// <summary>
        /// Makes a single attempt with no 401 handling, so an expired token simply yields false.
        /// </summary>
        public static async Task<bool> RefreshDevice(string token, string qrcode)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/refreshdevicekey", Method.Post);
            request.AddHeader("Authorization", "Bearer " + token);
            string body = " { \"qr\": " + JsonConvert.ToString(qrcode) + "}";
            request.AddStringBody(body, DataFormat.Json);

            var response = await client.ExecuteAsync(request);
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Fetches the signed-in member's profile. Any failure returns null, after at most one
        /// re-sign-in on a 401.
        /// </summary>
        public static async Task<Member> GetMember(string token, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/member", Method.Get);
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                Member responseObj = JsonConvert.DeserializeObject<Member>(response.Content);
                return responseObj;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return null;
                token = Preferences.Get("token", "");
                return await GetMember(token, true);
            }
            return null;
        }

        /// <summary>
        /// Fetches the tasks for one site. It returns the list only on a 200 and null otherwise.
        /// </summary>
        public static async Task<List<DalvetecTask>> GetSiteTasks(string token, int siteId, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/tasks", Method.Post);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + token);
            // Here siteId travels as a JSON string; 12 gives  { "siteId": "12" }. This differs
            // from the number used by getButtons and GetReminders.
            string body = " { \"siteId\": \"" + siteId.ToString() + "\" }";

            request.AddStringBody(body, DataFormat.Json);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var responseObj = JsonConvert.DeserializeObject<List<DalvetecTask>>(response.Content);
                return responseObj;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return null;
                token = Preferences.Get("token", "");
                return await GetSiteTasks(token, siteId, true);
            }

            return null;
        }

        /// <summary>
        /// Fetches the tasks of the signed-in member. There is no site filter, and the list is
        /// returned only on a 200.
        /// </summary>
        public static async Task<List<DalvetecTask>> GetMyTasks(string token, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/MyTasks", Method.Get);
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var responseObj = JsonConvert.DeserializeObject<List<DalvetecTask>>(response.Content);
                return responseObj;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return null;
                token = Preferences.Get("token", "");
                return await GetMyTasks(token, true);
            }

            return null;
        }

        /// <summary>
        /// Returns the recent access records from a 200 response, or null otherwise.
        /// </summary>
        public static async Task<List<Accesses>> GetRecentAccesses(string token, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/accesses", Method.Get);
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var responseObj = JsonConvert.DeserializeObject<List<Accesses>>(response.Content);
                return responseObj;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return null;
                token = Preferences.Get("token", "");
                return await GetRecentAccesses(token, true);
            }

            return null;
        }

        /// <summary>
        /// Sends the email and business id, then ignores the response, so callers get no indication
        /// of whether the request succeeded.
        /// </summary>
        public static async Task ForgotPassword(string email, int businessId)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/forgotpassword", Method.Post);
            request.AddHeader("Content-Type", "application/json");
            var body = " { \"email\": " + JsonConvert.ToString(email) + ",\"businessId\":" + businessId + " }";
            request.AddStringBody(body, DataFormat.Json);

            var response = await client.ExecuteAsync(request);
        }

        /// <summary>
        /// Changes the password with a single attempt and no re-sign-in. It returns true with a
        /// fixed message on a 200. Otherwise it returns false with the backend's first ModelState
        /// error, if it can be found.
        /// </summary>
        public static async Task<KeyValuePair<bool, string>> RenewPassword(string token, string oldpass, string newpass, string confirmpass)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/Account/ChangePassword", Method.Post);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + token);
            var body = " { \"OldPassword\": " + JsonConvert.ToString(oldpass) + ", \"NewPassword\":" + JsonConvert.ToString(newpass) + ",\"ConfirmPassword\":" + JsonConvert.ToString(confirmpass) + " }";
            request.AddStringBody(body, DataFormat.Json);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return new KeyValuePair<bool, string>(true, "The new password has been set successfully");
            }

            dynamic responseObj = JsonConvert.DeserializeObject<dynamic>(response.Content);
            // Each ?. stops the chain at the first missing step. For a body such as
            // {"ModelState":{"":["Wrong password"]}} the message is "Wrong password". Any other
            // shape falls to the default text.
            string error = responseObj?["ModelState"]?[""]?[0]?.ToString() ?? "Could not change the password, please try again later.";
            return new KeyValuePair<bool, string>(false, error);
        }

        /// <summary>
        /// Fetches the available task templates and returns them only on a 200.
        /// </summary>
        public static async Task<List<TaskTemplate>> GetTaskTemplates(string token, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/tasktemplates", Method.Get);
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var responseObj = JsonConvert.DeserializeObject<List<TaskTemplate>>(response.Content);
                return responseObj;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return null;
                token = Preferences.Get("token", "");
                return await GetTaskTemplates(token, true);
            }

            return null;
        }

        /// <summary>
        /// Fetches the schedules that belong to one template. Returns null on failure.
        /// </summary>
        public static async Task<List<TaskTemplateSchedule>> GetTaskTemplateSchedules(string token, int taskTemplate, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/tasktemplateschedules", Method.Post);
            request.AddHeader("Authorization", "Bearer " + token);
            // The template id is sent as a JSON string; 4 gives  { "taskTemplateId": "4" }.
            string body = " { \"taskTemplateId\": \"" + taskTemplate.ToString() + "\" }";

            request.AddStringBody(body, DataFormat.Json);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var responseObj = JsonConvert.DeserializeObject<List<TaskTemplateSchedule>>(response.Content);
                return responseObj;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return null;
                token = Preferences.Get("token", "");
                return await GetTaskTemplateSchedules(token, taskTemplate, true);
            }
            return null;
        }

        /// <summary>
        /// Creates a task type from a CreateTaskType model and returns success with a message. For
        /// 400 and 500 the message comes from the backend. Other failures, including a 401 after a
        /// failed re-sign-in, get a generic message.
        /// </summary>
        public static async Task<KeyValuePair<bool, string>> CreateTaskType(string token, int siteId, int taskTemplateId, string qr, string name, double latitude, double longitude, List<int> scheduleIds, List<int> employeeGroupIds, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/tasktype", Method.Post);
            request.AddHeader("Authorization", "Bearer " + token);
            CreateTaskType task = new CreateTaskType(siteId, taskTemplateId, qr, name, latitude, longitude, scheduleIds, employeeGroupIds);
            // Unlike the hand-built bodies elsewhere, this body is serialized from the model
            // object, including both id lists.
            request.AddJsonBody(task);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return new KeyValuePair<bool, string>(true, "Task added successfuly");
            }
            if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.InternalServerError)
            {
                // Expects a JSON body with a "Message" field on these two statuses.
                dynamic responseObj = JsonConvert.DeserializeObject<dynamic>(response.Content);
                string message = Convert.ToString(responseObj["Message"]);
                return new KeyValuePair<bool, string>(false, message);
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return new KeyValuePair<bool, string>(false, "Could not add the task, please try again later.");
                token = Preferences.Get("token", "");
                return await CreateTaskType(token, siteId, taskTemplateId, qr, name, latitude, longitude, scheduleIds, employeeGroupIds, true);
            }
            return new KeyValuePair<bool, string>(false, "Could not add the task, please try again later.");
        }

        /// <summary>
        /// Returns the task types for a site on a 200, or null otherwise. siteId is quoted as a
        /// JSON string, as in GetSiteTasks.
        /// </summary>
        public static async Task<List<TaskTypes>> GetTaskTypes(string token, int siteId, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/tasktypes", Method.Post);
            request.AddHeader("Authorization", "Bearer " + token);
            string body = " { \"siteId\": \"" + siteId.ToString() + "\" }";
            request.AddStringBody(body, DataFormat.Json);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var responseObj = JsonConvert.DeserializeObject<List<TaskTypes>>(response.Content);
                return responseObj;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return null;
                token = Preferences.Get("token", "");
                return await GetTaskTypes(token, siteId, true);
            }
            return null;
        }

        /// <summary>
        /// The site id travels in the path rather than the body; siteId 12 requests
        /// /api/building/12.
        /// </summary>
        public static async Task<BuildingStates> GetBuildingStates(string token, int siteId, bool resignedIn = false)
        {
            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/api/building/" + siteId.ToString(), Method.Get);
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                BuildingStates responseObj = JsonConvert.DeserializeObject<BuildingStates>(response.Content);
                return responseObj;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if (resignedIn || !await ResignIn()) return null;
                token = Preferences.Get("token", "");
                return await GetBuildingStates(token, siteId, true);
            }

            return null;
        }
        
        /// <summary>
        /// Signs in again with the saved email, business and password. Returns true when a new
        /// token is stored; otherwise the member has been sent to the page that asks for what is
        /// missing.
        /// </summary>
        public static async Task<bool> ResignIn()
        {
            // The checks run in order: email, then business, then password. The first missing item
            // decides which page opens, and the later checks are not reached.
            string email = Preferences.Get("email", "");
            if (email.Equals(""))
            {
                // A missing email clears every preference, not just the token, and removes the
                // saved password. The member starts over from the email page.
                Preferences.Clear();
                SecureStorage.Default.Remove("password");
                Application.Current.MainPage = new NavigationPage(new AddEmailPage());
                return false;
            }

            // Zero is the default, so a stored id of 0 counts as no business chosen.
            int businessId = Preferences.Get("businessId", 0);
            if (businessId == 0)
            {
                // The email is kept here, so the business page can work from it; only the password
                // and token go.
                SecureStorage.Default.Remove("password");
                Preferences.Remove("token");
                Application.Current.MainPage = new NavigationPage(new SelectBusinessPage());
                return false;
            }

            // LoginPage keeps the remembered password in SecureStorage.
            string password = await SecureStorage.Default.GetAsync("password") ?? "";
            if (password.Equals(""))
            {
                // Email and business stay stored, so the login page only needs the password again.
                Preferences.Remove("token");
                Application.Current.MainPage = new NavigationPage(new LoginPage());
                return false;
            }

            using var client = new RestClient();
            var request = new RestRequest(BaseUrl + "/token", Method.Post);
            request.AddHeader("ContentType", "application/x-www-form-urlencoded");
            request.AddHeader("Content-Type", "text/plain");

            string parameters = "userName=" + Uri.EscapeDataString(email) + "&password=" + Uri.EscapeDataString(password) + "&grant_type=password&client_secret=<CLIENT_SECRET>&business_id=" + businessId;
            request.AddParameter("text/plain", parameters, ParameterType.RequestBody);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                dynamic responseObj = JsonConvert.DeserializeObject<dynamic>(response.Content);
                // The new token is stored in both StaticData.token and Preferences. The retrying
                // methods read it back from Preferences.
                string token = responseObj.access_token;
                StaticData.token = token;
                Preferences.Set("token", token);
                return true;
            }
            else
            {
                // Any other outcome is treated like a missing email. All preferences and the saved
                // password are wiped, and the email page replaces the current one.
                Preferences.Clear();
                SecureStorage.Default.Remove("password");
                Application.Current.MainPage = new NavigationPage(new AddEmailPage());
            }
            return false;
        }
    }
}
