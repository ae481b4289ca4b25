/*
 * Plain data holder pairing a currency symbol with its title.
 */
namespace LORROLIO.Models
{
    class Currency
    {
        public string symbol;
        public string title;
    }
}
