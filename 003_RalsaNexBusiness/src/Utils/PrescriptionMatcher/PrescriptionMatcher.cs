/*
 * Compares prescription rx numbers after putting both through a format that each subclass defines.
 * All three MatchRxNumbers overloads end in the string version, which formats each side and
 * compares the results as plain strings. The default matcher only trims whitespace. The Qs1
 * matcher also left-pads with '0' to eight characters.
 */
using System;
using RalsaNexBusiness.Domain;

namespace RalsaNexBusiness.Utils.PrescriptionMatcher {
    public abstract class PrescriptionMatcher
    {
        protected abstract string FormatRxNumberForBackend(string rxNumber);

        protected PrescriptionMatcher()
        {
        }

        public bool MatchRxNumbers(Prescription prescription1, Prescription prescription2)
        {
            return MatchRxNumbers(prescription1.rx_number, prescription2.rx_number);
        }

        public bool MatchRxNumbers(Prescription prescription, string rxNumber)
        {
            return MatchRxNumbers(prescription.rx_number, rxNumber);
        }
        
        public bool MatchRxNumbers(string rxNumber1, string rxNumber2)
        {
            // Both numbers must be non-null, since both formatters call Trim on them.
            return FormatRxNumberForBackend(rxNumber1) == FormatRxNumberForBackend(rxNumber2);
        }
    }

    public class DefaultPrescriptionMatcher : PrescriptionMatcher
    {
        public DefaultPrescriptionMatcher()
        {
        }

        protected override string FormatRxNumberForBackend(string rxNumber)
        {
            return rxNumber.Trim();
        }
    }

    public class Qs1PrescriptionMatcher : PrescriptionMatcher
    {
        private const int RX_NUMBER_LENGTH = 8;
        private const char PADDING_CHAR = '0';

        public Qs1PrescriptionMatcher()
        {
        }

        protected override string FormatRxNumberForBackend(string rxNumber)
        {
            // " 12345" becomes "00012345" and so matches "12345". Numbers longer than eight
            // characters are kept as they are, because PadLeft never shortens.
            return rxNumber.Trim().PadLeft(RX_NUMBER_LENGTH, PADDING_CHAR);
        }
    }
}
