/*
 * Represents three named submission methods as shared static instances, each carrying its name
 * string. The private constructor keeps callers from creating any others.
 */
namespace RalsaNexBusiness.Domain
{
    public class SubmissionMethod
    {
        private SubmissionMethod(string methodName)
        {
            MethodName = methodName;
        }

        /// <summary>
        /// These refer to constants declared below; because consts are compile-time values, that
        /// declaration order is harmless.
        /// </summary>
        public static readonly SubmissionMethod QuickRefill = new SubmissionMethod(QUICKREFILL_STRING);
        public static readonly SubmissionMethod ScanAndFill = new SubmissionMethod(SCANANDFILL_STRING);
        public static readonly SubmissionMethod ViaProfile = new SubmissionMethod(VIAPROFILE_STRING);

        public const string QUICKREFILL_STRING = "QuickRefill";
        public const string SCANANDFILL_STRING = "ScanAndFill";
        public const string VIAPROFILE_STRING = "ViaProfile";

        public string MethodName { get; set; }

        public override string ToString()
        {
            return MethodName;
        }

        /// <summary>
        /// Compares names exactly and case-sensitively. Null, blank or unrecognized names, such as
        /// "quickrefill" or "ScanAndFill " with a trailing space, all fall back to QuickRefill.
        /// </summary>
        public static SubmissionMethod GetSubmissionMethodFor(string methodName)
        {
            if (string.IsNullOrWhiteSpace(methodName))
            {
                return QuickRefill;
            }
            if (methodName.Equals(QUICKREFILL_STRING))
            {
                return QuickRefill;
            }
            if (methodName.Equals(SCANANDFILL_STRING))
            {
                return ScanAndFill;
            }
            if (methodName.Equals(VIAPROFILE_STRING))
            {
                return ViaProfile;
            }
            return QuickRefill;
        }
    }
}
