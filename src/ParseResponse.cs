/*
 * Plain classes that XmlSerializer fills from the supplier's prebook reply in CheckRatesRS, which
 * reads the prebook code, price text, cancellation policies and notes; numbers stay strings and
 * are converted there.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

namespace HotelSources
{
    #region PreBook
    public class PreBookResult
    {
        public string PreBookCode { get; set; }

        public Price Price { get; set; }

        public CancellationPolicies CancellationPolicies { get; set; }

        public Notes Notes { get; set; }
    }

    public class Note
        {
        /// <summary>
        /// Without a name, repeated Text elements sit directly under Note rather than inside a
        /// wrapper element.
        /// </summary>
        [XmlElement()]
        public List<string> Text { get; set; }
    }

    public class CancellationPolicy
        {
        public string Deadline { get; set; }

        public string Percentage { get; set; }

        public string Text { get; set; }
        }

    public partial class Price
      {
        public string Text { get; set; }
      }

    public class CancellationPolicies
        {
        [XmlElement()]
        public List<CancellationPolicy> CancellationPolicy { get; set; }
    }

    public class Notes
    {
        [XmlElement()]
        public Note Note { get; set; }
    }
    #endregion
}
