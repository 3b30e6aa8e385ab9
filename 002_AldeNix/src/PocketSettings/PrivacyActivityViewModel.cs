/*
 * Builds the privacy statement text once, in the constructor. It inserts the company's display
 * name into each paragraph and the company's phone number into the contact paragraph. The
 * paragraphs are then placed under fixed headings in one string exposed through PrivacyText.
 */
using System;
using System.Linq;
using RalsaNexBusiness;
using RalsaNexBusiness.Repositories;
using AldeNix.Core;

namespace AldeNix.PocketSettings
{
    public class PrivacyActivityViewModel : BaseViewModel
    {
        public PrivacyActivityViewModel(IAppConfig config, ICompanyRepository companyRepo)
        {
            // Both values come from the company record read at construction. The name fills every
            // {0} in the sections below, so one paragraph can repeat it several times.
            var clientName = companyRepo.Company.display_name;
            var clientPhone = companyRepo.Company.phone_number;
            // Sections one to five go under the heading about collecting personal information, in
            // this order.
            var sectionOne = String.Format("{0} is committed to protecting your privacy and developing technology that gives you the most powerful and safe mobile experience. This Statement of Privacy applies to the {0} mobile applications and governs data collection and usage. By using the {0} mobile application, you consent to the data practices described in this statement.", clientName);
            var sectionTwo = String.Format("{0} collects personally identifiable information, such as your e-mail address, name, home or work address or telephone number. {0} also collects anonymous demographic information, which is not unique to you, such as your ZIP code, age, gender, preferences, interests and favorites.", clientName);
            var sectionThree = String.Format("There is also information about your mobile device hardware and software that is automatically collected by {0}. This information is used by {0} for the operation of the service, to maintain quality of the service, and to provide general statistics regarding use of the {0} mobile application.", clientName);
            var sectionFour = String.Format("Please keep in mind that if you directly disclose personally identifiable information or personally sensitive data through {0} public message boards, this information may be collected and used by others. Note: {0} does not read any of your private online communications.", clientName);
            var sectionFive = String.Format("{0} encourages you to review the privacy statements of mobile applications you choose to link to from {0} so that you can understand how those mobile applications collect, use and share your information. {0} is not responsible for the privacy statements or other content on mobile applications outside of the {0} and {0} family of mobile applications.", clientName);
            // Sections six to ten go under the heading about using personal information.
            var sectionSix = String.Format("{0} collects and uses your personal information to operate the {0} mobile application and deliver the services you have requested. {0} also uses your personally identifiable information to inform you of other products or services available from {0} and its affiliates. {0} may also contact you via surveys to conduct research about your opinion of current services or of potential new services that may be offered.", clientName);
            var sectionSeven = String.Format("{0} does not sell, rent or lease its customer lists to third parties. {0} may, from time to time, contact you on behalf of external business partners about a particular offering that may be of interest to you. In those cases, your unique personally identifiable information (e-mail, name, address, telephone number) is not transferred to the third party. In addition, {0} may share data with trusted partners to help us perform statistical analysis, send you email or postal mail, provide customer support, or arrange for deliveries. All such third parties are prohibited from using your personal information except to provide these services to {0}, and they are required to maintain the confidentiality of your information.", clientName);
            var sectionEight = String.Format("{0} does not use or disclose sensitive personal information, such as race, religion, or political affiliations, without your explicit consent.", clientName);
            var sectionNine = String.Format("{0} keeps track of the mobile applications and pages our customers visit within {0}, in order to determine what {0} services are the most popular. This data is used to deliver customized content and advertising within {0} to customers whose behavior indicates that they are interested in a particular subject area.", clientName);
            var sectionTen = String.Format("{0} mobile applications will disclose your personal information, without notice, only if required to do so by law or in the good faith belief that such action is necessary to: (a) conform to the edicts of the law or comply with legal process served on {0} or the site; (b) protect and defend the rights or property of {0}; and, (c) act under exigent circumstances to protect the personal safety of users of {0}, or the public.", clientName);
            // Section eleven is the only paragraph under the security heading.
            var sectionEleven = String.Format("{0} secures your personal information from unauthorized access, use or disclosure. {0} secures the personally identifiable information you provide on computer servers in a controlled, secure environment, protected from unauthorized access, use or disclosure. When personal information (such as a credit card number) is transmitted to other mobile applications, it is protected through the use of encryption.", clientName);
            // Section twelve is the only paragraph under the heading about changes to the
            // statement.
            var sectionTwelve = String.Format("{0} will occasionally update this Statement of Privacy to reflect company and customer feedback. {0} encourages you to periodically review this Statement to be informed of how {0} is protecting your information.", clientName);
            // The raw phone number is never placed in the text directly. It only feeds the
            // formatted number in section fourteen.
            var sectionThirteen = clientPhone;
            // The phone is cut into 3, 3 and 4 characters, so 5551234567 becomes (555) 123-4567.
            // Substring throws if the number has fewer than ten characters, and anything after the
            // tenth is dropped. The formatted number is passed as {1}, while {0} stays the client
            // name.
            var sectionFourteen = String.Format("{0} welcomes your comments regarding this Statement of Privacy. If you believe that {0} has not adhered to this Statement, please contact {0} at {1}. We will use commercially reasonable efforts to promptly determine and remedy the problem.", clientName, String.Format("({0}) {1}-{2}", sectionThirteen.Substring(0, 3), sectionThirteen.Substring(3, 3), sectionThirteen.Substring(6, 4)));
            // Placeholders {0} to {11} take sections one to twelve, and {12} takes section
            // fourteen, since section thirteen is used only for the number. The leading and
            // trailing spaces inside these literals, the line breaks and the headings between the
            // sections all end up in the final text.
            PrivacyText = String.Format("Mobile Privacy Statement                        \n" +
            "                        {0}                        \n" +
            "                        Collection of your Personal Information                       \n" +
            "                        {1}\n" +
            "                        {2}\n" +
            "                        {3}\n" +
            "                        {4}\n" +
            "                        Use of your Personal Information\n" +
            "                        {5}\n" +
            "                        {6}\n" +
            "                        {7}\n" +
            "                        {8}                      \n" +
            "                        {9}                      \n" +
            "                        Security of your Personal Information\n" +
            "                        {10}\n" +
            "                        Changes to this Statement\n" +
            "                        {11}\n" +
            "                        Contact Information\n" +
            "                        {12}", 
            sectionOne, sectionTwo, sectionThree, sectionFour, sectionFive, sectionSix, sectionSeven, sectionEight, sectionNine, sectionTen, sectionEleven, sectionTwelve, sectionFourteen);
        }

        /// <summary>
        /// Set only in the constructor, so the text keeps the company name and phone read at that
        /// time.
        /// </summary>
        public string PrivacyText { get; private set; }
    }
}
