/*
 * Loads a JSON state file and finds the first entry whose key contains "_current". It
 * base64-decodes that entry's value to get the name of a second key, then base64-decodes the value
 * stored under that name into JSON and deserializes it to Prefs_Config.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using QuataLix.Client.Data;

namespace QuataLix.Client.Helper
{
    public class PrefsHelper
    {
        public Prefs_Config ReadPrefs()
        {
            
            JObject state;
            using (StreamReader r = File.OpenText("C:\\ProgramData\\Pellerel\\server-state.conf"))
            {
                state = (JObject)JToken.ReadFrom(new JsonTextReader(r));
            }

           
            string value = "";

            // Only the first matching key is used, because the loop breaks on it.
            foreach (KeyValuePair<string, JToken> item in state)
            {
                if (item.Key.Contains("_current"))
                {
                    value = item.Value.ToString();
                    break;
                }
            }
      
            // The selected value names another entry, and that entry's value is itself
            // base64-encoded JSON.
            var res = state[Base64Decode(value)].ToString();

            res = Base64Decode(res);

            // now create a C# object of the resulting JSON

            Prefs_Config myClass = JsonConvert.DeserializeObject<Prefs_Config>(res);

            return myClass;
        }

        private string Base64Decode(string base64EncodedData)
        {
            // Convert.FromBase64String throws FormatException on invalid base64.
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
    
}
