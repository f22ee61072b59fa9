/*
 * Wraps the ER service's HTTP endpoints: each public method builds a method path with its query
 * parameters and hands it to Call, which chooses GET or POST, turns a missing reply or an
 * error_description reply into an exception, and deserializes the rest into the requested type.
 * AppApiDataProvider uploads an attachment through the same Call and turns any failure into an Id
 * of 0. ElementExtensions holds small Xamarin.Forms helpers for list cells and ancestor lookup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lk.Core;
using lk.Models.Employer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lk.Employer
{
    /// <summary>
    /// Calls of the ER service: {WebServiceURL}/{method}, scalars in the query, a model in the JSON body.
    /// A reply carrying error_description, or no reply, throws with that text.
    /// </summary>
    public static class WebService
    {
        public static Task<string> GetTabNumber() => Call<string>("GetTabNumber");

        public static Task<User> GetPersonFull(string tabNum) => Call<User>($"GetPersonFull?tabNum={tabNum}");

        public static Task<List<RequestList>> RequestList(RequestListParams param) => Call<List<RequestList>>("RequestList", param);

        public static Task<IEnumerable<AbsenceTypes>> GetAbsenceTypeList() => Call<IEnumerable<AbsenceTypes>>("GetAbsenceTypeList");

        public static Task<AbsenceExt> GetAbsenceRequest(long id, int typeId, string tabNum) =>
            Call<AbsenceExt>($"GetAbsenceRequest?id={id}&typeId={typeId}&tabNum={tabNum}");

        public static Task<string> AddAbsenceRequest(AbsenceRequest request) => Call<string>("AddAbsenceRequest", request);

        /// <summary>
        /// Passing "" as the body makes Call send a POST with an empty body instead of a GET.
        /// </summary>
        public static Task<string> DeleteAbsenceRequest(long id) => Call<string>($"DeleteAbsenceRequest?id={id}", "");

        public static Task<string> DecideAbsenceRequest(AbsenceDecisionRequest request, string tabNum) =>
            Call<string>($"DecideAbsenceRequest?tabNum={tabNum}", request);

        public static Task<string> InvolveAbsenceRequest(InvolveRequest request, string tabNum) =>
            Call<string>($"InvolveAbsenceRequest?tabNum={tabNum}", request);

        /// <summary>
        /// The free-text mask is escaped; the bool goes into the query as True or False.
        /// </summary>
        public static Task<IEnumerable<UserAD>> GetUserAD(string mask, bool withPhoto) =>
            Call<IEnumerable<UserAD>>($"GetUserAD?mask={Uri.EscapeDataString(mask)}&withPhoto={withPhoto}");

        public static Task<AbsenceFiles> GetAbsenceFile(long id) => Call<AbsenceFiles>($"GetAbsenceFile?id={id}");

        /// <summary>GET without a body, POST with one (a model is sent as JSON).</summary>
        internal static async Task<T> Call<T>(string method, object body = null)
        {
            var url = $"{Backend.WebServiceURL}/{method}";
            // A string body is sent as it is; any other object is serialized to JSON first.
            var json = body == null ? await HttpHelper.Get(url)
                : await HttpHelper.Post(url, body as string ?? JsonConvert.SerializeObject(body));
            if (json == null) throw new Exception("Сервер не отвечает");
            // Only a reply starting with '{' is checked for error_description; arrays and scalars
            // go straight to deserialization.
            if (json.TrimStart().StartsWith("{") && JObject.Parse(json)["error_description"] != null)
                throw new Exception(JsonConvert.DeserializeObject<ApiError>(json).error_description);
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    public static class AppApiDataProvider
    {
        /// <summary>Uploads a file; its Id, or 0 when the upload failed.</summary>
        public static async Task<long> PostFileBytes(string fileName, byte[] bytes)
        {
            try
            {
                // For "report.pdf", Name is "report" and Ext is ".pdf", dot included.
                var file = new AbsenceFiles { Name = System.IO.Path.GetFileNameWithoutExtension(fileName), Ext = System.IO.Path.GetExtension(fileName), FileStream = bytes };
                // A server error thrown by Call is caught below as well, so callers only ever see
                // 0.
                return await WebService.Call<long>("AddAbsenceFile", file);
            }
            catch (Exception) { return 0; }
        }
    }

    public static class ElementExtensions
    {
        /// <summary>
        /// Only templated cells that are ViewCells are returned; other cell types are skipped.
        /// </summary>
        public static IEnumerable<Xamarin.Forms.ViewCell> GetViewCells(this Xamarin.Forms.ListView list) =>
            System.Linq.Enumerable.OfType<Xamarin.Forms.ViewCell>(list.TemplatedItems);

        public static Xamarin.Forms.Element ClosestParentByType(this Xamarin.Forms.Element element, Type type)
        {
            // The search starts at the parent, so the element itself never matches; a null element
            // or no matching ancestor gives null.
            var parent = element?.Parent;
            while (parent != null && !type.IsInstanceOfType(parent)) parent = parent.Parent;
            return parent;
        }
    }
}
