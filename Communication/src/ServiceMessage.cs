using Newtonsoft.Json.Linq;

namespace Communication.Common
{
    /// <summary>
    /// One message on the service link. A call carries Id above zero, Method and Args; its answer
    /// carries the same Id with Result or Error. A push from the service (an ICallbacker method)
    /// carries Id 0.
    /// </summary>
    public class ServiceMessage
    {
        public int Id { get; set; }

        public string Method { get; set; }

        public JToken[] Args { get; set; }

        public JToken Result { get; set; }

        public string Error { get; set; }
    }
}
