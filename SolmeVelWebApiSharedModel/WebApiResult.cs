/*
 * Wraps a server reply: an Ok flag, an error message and a typed Result.
 */
namespace SolmeVelWebApiSharedModel
{
    public class WebApiResult<T>
    {
        public bool Ok { get; set; }
        public string ErrorMessage { get; set; }
        public T Result { get; set; }
    }
}
