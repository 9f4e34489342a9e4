/*
 * Posts a form-encoded request to the radio API asking what a channel is streaming, and maps the
 * JSON reply onto a CurrentlyStreamingDto. The constructor creates the single HttpClient that
 * every call uses.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using TalraRen.DTOs;
using TalraRen.Helpers;
using Newtonsoft.Json;

namespace TalraRen.Services
{
    public class ApiService
    {
        /// <summary>
        /// One client is reused for every request.
        /// </summary>
        private HttpClient _client;
        public ApiService()
        {
            _client = new HttpClient();
        }

        /// <summary>
        /// The radio argument is sent as the channel form field, next to a fixed get_stream_info
        /// command.
        /// </summary>
        public async Task<CurrentlyStreamingDto> GetCurrentlyStreamingInfo(string radio)
        {
            var response =
                await _client.PostAsync(Settings.RadioApiUrl,
                    new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        { "command", "get_stream_info" },
                        { "channel", radio }
                    }));

            // A non-success status throws HttpRequestException before the body is parsed.
            response.EnsureSuccessStatusCode();
            // The body is read fully as a string before it is deserialized.
            return JsonConvert.DeserializeObject<CurrentlyStreamingDto>(await response.Content.ReadAsStringAsync());
        }
    }
}
