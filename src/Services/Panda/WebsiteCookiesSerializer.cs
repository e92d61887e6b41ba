/*
 * Newtonsoft.Json converter that reads a JSON object mapping domain names to arrays of cookies and
 * flattens it into one List<WebsiteCookie>, setting each cookie's Domain from its key; writing is
 * not supported.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.Auth.Map.Services.Panda
{
    /// <summary>
    /// website cookies serializer.
    /// </summary>
    public class WebsiteCookiesSerializer : JsonConverter
    {
        /// <summary>
        /// can convert.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            // Applies to List<WebsiteCookie> and types derived from it.
            return typeof(List<WebsiteCookie>).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// write json.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// read json
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var toReturn = new List<WebsiteCookie>();

            // JObject.Load sits outside the try, so input that isn't a JSON object fails the whole
            // read.
            var obj = JObject.Load(reader);
            // Walks properties in order; {"x":[c1,c2],"y":[c3]} yields c1, c2, c3 with Domain x,
            // x, y.
            for (var token = obj.First; token != null; token = token.Next)
            {
                // A failure while converting or stamping one property's cookies is swallowed, and
                // the loop moves on to the next property.
                try
                {
                    var domain = ((JProperty)token).Name;
                    var tokenWebsiteCookies = token.First.ToObject<WebsiteCookie[]>();

                    foreach (var cookie in tokenWebsiteCookies)
                    {
                        cookie.Domain = domain;
                        toReturn.Add(cookie);
                    }
                }
                catch (Exception)
                {
                }
            }

            return toReturn;
        }
    }
}
