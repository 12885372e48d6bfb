/*
 * Names a rejected field and the error text given for it.
 */
namespace PRILALIO.SDK.Contracts.Service.Telemetry.Models
{
    public class RejectedEvent
    {
        public string   Field { get; set; }
        public string   Error { get; set; }
    }
}
