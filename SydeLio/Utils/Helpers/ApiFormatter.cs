/*
 * Turns a JSON object whose values are error lists into indented plain text, and returns the input
 * unchanged when it cannot be parsed as an object.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SydeLio.Utils.Helpers
{
    public static class ApiFormatter
    {
        public static string FormatApiErrors(string jsonContent)
        {
            var formattedErrors = new StringBuilder();

            try
            {
                var errorObject = JObject.Parse(jsonContent);

                foreach (var property in errorObject.Properties())
                {
                    formattedErrors.AppendLine($"{property.Name}:");

                    // Only array values get item lines; a string or number value leaves just its
                    // name followed by a blank line.
                    if (property.Value is JArray array)
                    {
                        foreach (var item in array)
                        {
                            formattedErrors.AppendLine($"\t- {item}");
                        }
                    }

                    formattedErrors.AppendLine();
                }
            }
            catch (Exception)
            {
                // Any parse failure, including JSON whose root is not an object, falls back to the
                // raw text.
                return jsonContent;
            }


            return formattedErrors.ToString();
        }
    }
}
