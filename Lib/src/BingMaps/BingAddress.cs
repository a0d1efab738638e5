/*
 * Holds the address parts used for map URLs and joins city, street and post code with ", " into
 * the query text. An address is valid only when it has a post code.
 */
namespace Lib.BingMaps
{
    public class BingAddress
    {
        private const string _Separator = ", ";
        private string _errorMessage = "";

        public BingAddress(string city, string street, string postCode, string description)
        {
            City = city;
            Street = street;
            PostCode = postCode;
            Description = description;
        }

        public string Street { get; }

        public string City { get; }

        public string PostCode { get; }

        public string Description { get; }

        public string ErrorMessage
        {
            get { return string.Format("{0}: {1}", Description, _errorMessage); }
        }

        public bool IsValid()
        {
            var result = true;
            
            if (string.IsNullOrEmpty(PostCode))
            {
                // Each failing call appends again, so the text repeats on repeated calls; with
                // Description "Objekt", one failure gives "Objekt:  PLZ notwendig".
                _errorMessage += " PLZ notwendig";
                result = false;
            }
            return result;
        }

        public override string ToString()
        {
            return string.Join(_Separator, City, Street, PostCode);
        }
    }
}
