using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolmeVelWebApiSharedModel.Tools
{
    public static class Consts
    {
        // The properties sent with a crash report: the failing call and its input as JSON.
        public static IDictionary<string, string> AppCenterAttachment(string method, object input)
        {
            return new Dictionary<string, string> { { "Method", method }, { "Input", JsonConvert.SerializeObject(input) } };
        }
    }
}
