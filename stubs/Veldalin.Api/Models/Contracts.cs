// Stands in for the Veldalin SDK and service: prime contracts and their pay applications.
namespace Veldalin.Api.Models
{
    public class PrimeContract
    {
        public long Id { get; set; }
    }

    public class PayApplication
    {
        public long Id { get; set; }
    }
}
