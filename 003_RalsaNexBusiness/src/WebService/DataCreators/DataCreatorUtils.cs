using System;
using System.Text;

namespace RalsaNexBusiness.WebService.DataCreators
{
    public static class DataCreatorUtils
    {
        /// <summary>
        /// The answers to the extra questions as form pairs answers[question]=response, each ending with '&'
        /// so the fixed fields can follow. No answers (or none asked) give an empty string.
        /// </summary>
        public static string GetAnswersString(RefillRequestData refillRequestData)
        {
            var builder = new StringBuilder();
            if (refillRequestData.AdditionalQuestions == null)
            {
                return string.Empty;
            }
            foreach (var answer in refillRequestData.AdditionalQuestions)
            {
                builder.AppendFormat("answers[{0}]={1}&", Uri.EscapeDataString(answer.Question ?? string.Empty),
                                     Uri.EscapeDataString(answer.Response ?? string.Empty));
            }
            return builder.ToString();
        }
    }
}
