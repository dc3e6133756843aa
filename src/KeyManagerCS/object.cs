/*
 * Holds the dialog result, user ID and password as strings, under the same JSON keys that doPrompt
 * writes.
 */
using Newtonsoft.Json;

[JsonObjectAttribute]
public class skmDirect_parameters {
    [JsonProperty] public string dialog_result { get; set; }
    [JsonProperty] public string user_id       { get; set; }
    [JsonProperty] public string password      { get; set; }
}
