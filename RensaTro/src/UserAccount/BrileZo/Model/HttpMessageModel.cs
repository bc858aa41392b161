/*
 * Response envelope whose data field carries the result as a string.
 */
namespace RensaTro.UserAccount.BrileZo.Model
{
    public class HttpMessageModel
    {
        public string code { get; set; }
        public string data { get; set; }
        public string message { get; set; }

    }
}
