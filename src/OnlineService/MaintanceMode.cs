using BackItUp.Network.Requesting.Help;
using Newtonsoft.Json.Linq;

namespace BackItUp.OnlineService
{
    /// <summary>
    /// Whether the service is down for maintenance, and what it says about it.
    /// </summary>
    public class MaintanceMode
    {
        public MaintanceMode(JObject jMaintanceMode)
        {
            IsInMaintance = JSonHelper.GetJObjectPropValue<bool>(jMaintanceMode, "maintenance");
            Message = JSonHelper.GetJObjectPropStringValue(jMaintanceMode, "message");
        }

        public bool IsInMaintance { get; private set; }

        public string Message { get; private set; }
    }
}
