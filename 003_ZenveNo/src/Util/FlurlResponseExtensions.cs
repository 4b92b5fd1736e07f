using System.Net.Http;
using System.Threading.Tasks;
using Flurl.Http;
using Newtonsoft.Json;

namespace ZenveNo.Util {
    /// <summary>
    /// What Flurl.Http 2.4.2 lacks beside what the program calls: a POST with no body, and reading
    /// an already awaited response.
    /// </summary>
    public static class FlurlResponseExtensions {
        public static Task<HttpResponseMessage> PostAsync(this IFlurlRequest request) {
            return request.SendAsync(HttpMethod.Post);
        }

        public static async Task<T> ReceiveJson<T>(this HttpResponseMessage response) {
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        public static Task<string> ReceiveString(this HttpResponseMessage response) {
            return response.Content.ReadAsStringAsync();
        }
    }
}
