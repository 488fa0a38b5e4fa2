/*
 * Holds a sample's id, name, description, type, bar codes, injection count, order number and
 * OLInstrument, with nested types for its amount and its location.
 */
namespace openlab2mcds {
    public class OLSample {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public OLSampleLocation Location { get; set; }
        public string SampleType { get; set; }
        public string SampleBarCode { get; set; }
        public string ExpectedBarCode { get; set; }
        public int NumberOfInjections { get; set; }
        public int OrderNumber { get; set; }
        public OLSampleAmout Amount { get; set; }
        public OLInstrument Instrument { get; set; }

        /// <summary>
        /// The amount is a double value, with its unit kept as a separate string.
        /// </summary>
        public class OLSampleAmout {
          
           public double Value { get; set; }
           public string  Unit { get; set; }
        }
        /// <summary>
        /// The location carries only a single full-location string.
        /// </summary>
        public class OLSampleLocation
        {

            public string FullLocation { get; set; }
        }
    }


}
