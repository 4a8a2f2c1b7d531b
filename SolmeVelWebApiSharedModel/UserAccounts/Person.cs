/*
 * Holds a person's email and first name.
 */
namespace SolmeVelWebApiSharedModel.UserAccounts
{
    public class Person
    {
        public string Email { get; set; }
        public string Firstname { get; set; }
    }
}
