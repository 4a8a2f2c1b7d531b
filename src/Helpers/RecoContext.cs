using Newtonsoft.Json;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Helpers
{
    // Recommendations kept on the phone between sessions, by key, beside the other recommendation
    // data of LocalDBManager (so a log-out forgets them too). The pages keep their
    // expiry under their own keys.
    public static class RecoContext
    {
        // The recommendation saved under key; null when there is none.
        public static RecommendationModel GetReco(string key)
        {
            var saved = LocalDBManager.Instance.GetDBReco(key)?.Value;
            if (string.IsNullOrEmpty(saved))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<RecommendationModel>(saved);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // Saves reco under key (null forgets it).
        public static void SaveContexts(string key, RecommendationModel reco)
        {
            LocalDBManager.Instance.SetDBReco(key, reco == null ? null : JsonConvert.SerializeObject(reco));
        }
    }
}
