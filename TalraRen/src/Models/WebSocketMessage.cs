/*
 * JSON shape of playlist socket messages: a command string plus data holding a list of items, with
 * JsonProperty mapping each lowercase key to a property.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TalraRen.Models
{
    public class WebSocketMessage
    {
        [JsonProperty(PropertyName = "cmd")]
        public string Cmd { get; set; }

        [JsonProperty(PropertyName = "data")]
        public WebSocketMessageData Data { get; set; }
    }
    
    public class WebSocketMessageData
    {
        [JsonProperty(PropertyName = "items")]
        public IList<WebSocketMessageDataItem> Items { get; set; }
    }

    public class WebSocketMessageDataItem
    {
        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }
        
        [JsonProperty(PropertyName = "artist")]
        public string Artist { get; set; }
        
        [JsonProperty(PropertyName = "timestamp")]
        public double Timestamp { get; set; }
        
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
    }
}
