/*
 * Carries an email, an integer Last4 and a Test flag in one request.
 */
namespace SolmeVelWebApiSharedModel
{
    public class SearchLast4
    {
        public string Email { get; set; }
        public int Last4 { get; set; }
        public bool Test { get; set; }
    }
}
