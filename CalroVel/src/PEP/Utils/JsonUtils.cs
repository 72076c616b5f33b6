/*
 * Turns any object into a JSON string with Newtonsoft's default settings.
 */
using Newtonsoft.Json;

namespace CalroVel.PEP.Utils
{
    public static class JsonUtils
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
