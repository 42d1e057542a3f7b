/*
 * A postal address as seven settable strings: three street lines, then city, state, postal code
 * and country, with no checks or defaults.
 */
namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A postal address of a contact.
    /// </summary>
    public class Address
    {
        public string Line1 { get; set; }

        public string Line2 { get; set; }

        public string Line3 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public string Country { get; set; }
    }
}
