/*
 * Deserializes JSON into a reference type, failing if the JSON has properties the type lacks.
 * Errors are written to the console, and the method returns false with a null result instead of
 * throwing.
 */
using System;
using Newtonsoft.Json;

public static class JsonHelper
{
    public static bool TryDeserialize<T>(string json, out T result) where T : class
    {
        try
        {
            var settings = new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Error
            };
            result = JsonConvert.DeserializeObject<T>(json, settings);
            // A JSON literal "null" deserializes to null without an exception, so it is reported
            // as failure here.
            return result != null;
        }
        catch (JsonException ex)
        {
            Console.WriteLine("Deserialization failed: " + ex.Message);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Unexpected error: " + ex.Message);
        }

        result = default;
        return false;
    }
}
