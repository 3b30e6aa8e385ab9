/*
 * Builds the end user license agreement shown on the terms screen as one string, computed once in
 * the constructor and stored in TermsText. The text is split into thirteen parts. Only the first
 * part is personalised, with the company's display name read from the company repository; the rest
 * are fixed. The parts are then joined in order into a single verbatim template under a heading
 * line. Nothing is read again later, so a change to the company after construction does not reach
 * TermsText.
 */
using System.ComponentModel;
using AldeNix.Core;
using RalsaNexBusiness;
using RalsaNexBusiness.Repositories;

namespace AldeNix.PocketSettings
{
	public class TermsActivityViewModel : BaseViewModel
	{
		/// <summary>
		/// The public setter lets the text be replaced after construction; otherwise it holds the
		/// agreement built below.
		/// </summary>
		public string TermsText { get; set;} 
		
		public TermsActivityViewModel(IAppConfig config, ICompanyRepository companyRepository)
		{

			// Read once. A null Company throws NullReferenceException when display_name is read
			// below.
			var company = companyRepository.Company;

			// This is the only part with a placeholder. A display_name of "Riverside" gives "The
			// Riverside PocketRx is licensed, not sold, ...". A null display_name formats as an
			// empty string, leaving two spaces between "The" and "PocketRx".
			string termsPart1 = string.Format(
				"The {0} PocketRx is licensed, not sold, to You for use only under the terms of this license. The licensor ('Application Provider') reserves all rights not expressly granted to You. The Product that is subject to this license is referred to in this license as the 'Licensed Application.'",
				 company.display_name);
			
			// Parts 2 to 13 pass no arguments, yet string.Format still parses their text for
			// braces, so a literal { or } added to any of them must be doubled or the call throws
			// FormatException.
			string termsPart2 = string.Format(
				"a. Scope of License: This license granted to You for the Licensed Application by Application Provider is limited to a non-transferable license to use the Licensed Application on any android device that You own or control. This license does not allow You to use the Licensed Application on any android device that You do not own or control, and You may not distribute or make the Licensed Application available over a network where it could be used by multiple devices at the same time. You may not rent, lease, lend, sell, redistribute or sublicense the Licensed Application. You may not copy (except as expressly permitted by this license), decompile, reverse engineer, disassemble, attempt to derive the source code of, modify, or create derivative works of the Licensed Application, any updates, or any part thereof (except as and only to the extent any foregoing restriction is prohibited by applicable law or to the extent as may be permitted by the licensing terms governing use of any open sourced components included with the Licensed Application). Any attempt to do so is a violation of the rights of the Application Provider and its licensors. If You breach this restriction, You may be subject to prosecution and damages. The terms of the license will govern any upgrades provided by Application Provider that replace and/or supplement the original Product, unless such upgrade is accompanied by a separate license in which case the terms of that license will govern.");

			// Lettered sections a to h fall in parts 2, 3, 4, 5, 10, 11, 12 and 13; parts 6 to 9
			// continue section d without a letter of their own.
			string termsPart3 = string.Format(
				"b. Consent to Use of Data: You agree that Application Provider may collect and use technical data and related information, including but not limited to technical information about Your device, system and application software, and peripherals, that is gathered periodically to facilitate the provision of software updates, product support and other services to You (if any) related to the Licensed Application. Application Provider may use this information, as long as it is in a form that does not personally identify You, to improve its products or to provide services or technologies to You.");

			// This part becomes placeholder {3} in the final template; each part's index there is
			// one less than its number.
			string termsPart4 = string.Format(
				"c. Termination. The license is effective until terminated by You or Application Provider. Your rights under this license will terminate automatically without notice from the Application Provider if You fail to comply with any term(s) of this license. Upon termination of the license, You shall cease all use of the Licensed Application, and destroy all copies, full or partial, of the Licensed Application.");
			
			// The typographic apostrophe (’) passes through unchanged, alongside the straight
			// quotes used elsewhere in the text.
			string termsPart5 = string.Format(
				"d. Services; Third Party Materials. The Licensed Application may enable access to Application Provider’s and third party services and web sites (collectively and individually, 'Services'). Use of the Services may require Internet access and that You accept additional terms of service.");
			
			// Continues section d; it begins a new paragraph only through the line break the
			// template puts before its placeholder.
			string termsPart6 = string.Format(
				"You understand that by using any of the Services, You may encounter content that may be deemed offensive, indecent, or objectionable, which content may or may not be identified as having explicit language, and that the results of any search or entering of a particular URL may automatically and unintentionally generate links or references to objectionable material. Nevertheless, You agree to use the Services at Your sole risk and that the Application Provider shall not have any liability to You for content that may be found to be offensive, indecent, or objectionable."); 
			
			// The longest unlettered part of section d; it fills placeholder {6}.
			string termsPart7 = string.Format(
				"Certain Services may display, include or make available content, data, information, applications or materials from third parties ('Third Party Materials') or provide links to certain third party websites. By using the Services, You acknowledge and agree that the Application Provider is not responsible for examining or evaluating the content, accuracy, completeness, timeliness, validity, copyright compliance, legality, decency, quality or any other aspect of such Third Party Materials or web sites. The Application Provider does not warrant or endorse and does not assume and will not have any liability or responsibility to You or any other person for any third-party Services, Third Party Materials or websites, or for any other materials, products, or services of third parties. Third Party Materials and links to other websites are provided solely as a convenience to You. Financial information displayed by any Services is for general informational purposes only and is not intended to be relied upon as investment advice. Before executing any securities transaction based upon information obtained through the Services, You should consult with a financial professional. Location data provided by any Services is for basic navigational purposes only and is not intended to be relied upon in situations where precise location information is needed or where erroneous, inaccurate or incomplete location data may lead to death, personal injury, property or environmental damage. Neither the Application Provider, nor any of its content providers, guarantees the availability, accuracy, completeness, reliability, or timeliness of stock information or location data displayed by any Services.");

			// Fills placeholder {7}, whose template line ends in a long run of spaces that is
			// copied into the output.
			string termsPart8 = string.Format(
				"You agree that any Services contain proprietary content, information and material that is protected by applicable intellectual property and other laws, including but not limited to copyright, and that You will not use such proprietary content, information or materials in any way whatsoever except for permitted use of the Services. No portion of the Services may be reproduced in any form or by any means. You agree not to modify, rent, lease, loan, sell, distribute, or create derivative works based on the Services, in any manner, and You shall not exploit the Services in any unauthorized way whatsoever, including but not limited to, by trespass or burdening network capacity. You further agree not to use the Services in any manner to harass, abuse, stalk, threaten, defame or otherwise infringe or violate the rights of any other party, and that the Application Provider is not in any way responsible for any such use by You, nor for any harassing, threatening, defamatory, offensive or illegal messages or transmissions that You may receive as a result of using any of the Services.");
			
			// Fills placeholder {8} and is the last part of section d before the warranty section.
			string termsPart9 = string.Format(
				"In addition, third party Services and Third Party Materials that may be accessed from, displayed on or linked to from the android device are not available in all languages or in all countries. The Application Provider makes no representation that such Services and Materials are appropriate or available for use in any particular location. To the extent You choose to access such Services or Materials, You do so at Your own initiative and are responsible for compliance with any applicable laws, including but not limited to applicable local laws. The Application Provider, and its licensors, reserve the right to change, suspend, remove, or disable access to any Services at any time without notice. In no event will the Application Provider be liable for the removal of or disabling of access to any such Services. The Application Provider may also impose limits on the use of or access to certain Services, in any case and without notice or liability.");
			
			// The all-capitals text is kept exactly as written, because no case change is applied
			// to any part.
			string termsPart10 = string.Format(
				"e. NO WARRANTY: YOU EXPRESSLY ACKNOWLEDGE AND AGREE THAT USE OF THE LICENSED APPLICATION IS AT YOUR SOLE RISK AND THAT THE ENTIRE RISK AS TO SATISFACTORY QUALITY, PERFORMANCE, ACCURACY AND EFFORT IS WITH YOU. TO THE MAXIMUM EXTENT PERMITTED BY APPLICABLE LAW, THE LICENSED APPLICATION AND ANY SERVICES PERFORMED OR PROVIDED BY THE LICENSED APPLICATION ('SERVICES') ARE PROVIDED 'AS IS' AND 'AS AVAILABLE', WITH ALL FAULTS AND WITHOUT WARRANTY OF ANY KIND, AND APPLICATION PROVIDER HEREBY DISCLAIMS ALL WARRANTIES AND CONDITIONS WITH RESPECT TO THE LICENSED APPLICATION AND ANY SERVICES, EITHER EXPRESS, IMPLIED OR STATUTORY, INCLUDING, BUT NOT LIMITED TO, THE IMPLIED WARRANTIES AND/OR CONDITIONS OF MERCHANTABILITY, OF SATISFACTORY QUALITY, OF FITNESS FOR A PARTICULAR PURPOSE, OF ACCURACY, OF QUIET ENJOYMENT, AND NON-INFRINGEMENT OF THIRD PARTY RIGHTS. APPLICATION PROVIDER DOES NOT WARRANT AGAINST INTERFERENCE WITH YOUR ENJOYMENT OF THE LICENSED APPLICATION, THAT THE FUNCTIONS CONTAINED IN, OR SERVICES PERFORMED OR PROVIDED BY, THE LICENSED APPLICATION WILL MEET YOUR REQUIREMENTS, THAT THE OPERATION OF THE LICENSED APPLICATION OR SERVICES WILL BE UNINTERRUPTED OR ERROR-FREE, OR THAT DEFECTS IN THE LICENSED APPLICATION OR SERVICES WILL BE CORRECTED. NO ORAL OR WRITTEN INFORMATION OR ADVICE GIVEN BY APPLICATION PROVIDER OR ITS AUTHORIZED REPRESENTATIVE SHALL CREATE A WARRANTY. SHOULD THE LICENSED APPLICATION OR SERVICES PROVE DEFECTIVE, YOU ASSUME THE ENTIRE COST OF ALL NECESSARY SERVICING, REPAIR OR CORRECTION. SOME JURISDICTIONS DO NOT ALLOW THE EXCLUSION OF IMPLIED WARRANTIES OR LIMITATIONS ON APPLICABLE STATUTORY RIGHTS OF A CONSUMER, SO THE ABOVE EXCLUSION AND LIMITATIONS MAY NOT APPLY TO YOU.");
			
			// The dollar sign and amount are plain text to string.Format; only braces have meaning
			// in its format strings.
			string termsPart11 = string.Format(
				"f. Limitation of Liability. TO THE EXTENT NOT PROHIBITED BY LAW, IN NO EVENT SHALL APPLICATION PROVIDER BE LIABLE FOR PERSONAL INJURY, OR ANY INCIDENTAL, SPECIAL, INDIRECT OR CONSEQUENTIAL DAMAGES WHATSOEVER, INCLUDING, WITHOUT LIMITATION, DAMAGES FOR LOSS OF PROFITS, LOSS OF DATA, BUSINESS INTERRUPTION OR ANY OTHER COMMERCIAL DAMAGES OR LOSSES, ARISING OUT OF OR RELATED TO YOUR USE OR INABILITY TO USE THE LICENSED APPLICATION, HOWEVER CAUSED, REGARDLESS OF THE THEORY OF LIABILITY (CONTRACT, TORT OR OTHERWISE) AND EVEN IF APPLICATION PROVIDER HAS BEEN ADVISED OF THE POSSIBILITY OF SUCH DAMAGES. SOME JURISDICTIONS DO NOT ALLOW THE LIMITATION OF LIABILITY FOR PERSONAL INJURY, OR OF INCIDENTAL OR CONSEQUENTIAL DAMAGES, SO THIS LIMITATION MAY NOT APPLY TO YOU. In no event shall Application Provider’s total liability to you for all damages (other than as may be required by applicable law in cases involving personal injury) exceed the amount of fifty dollars ($50.00). The foregoing limitations will apply even if the above stated remedy fails of its essential purpose.");
			
			// Section g fills placeholder {11}; like every part except the first, its text is used
			// exactly as written.
			string termsPart12 = string.Format(
				"g. You may not use or otherwise export or re-export the Licensed Application except as authorized by United States law and the laws of the jurisdiction in which the Licensed Application was obtained. In particular, but without limitation, the Licensed Application may not be exported or re-exported (a) into any U.S. embargoed countries or (b) to anyone on the U.S. Treasury Department's list of Specially Designated Nationals or the U.S. Department of Commerce Denied Person’s List or Entity List. By using the Licensed Application, you represent and warrant that you are not located in any such country or on any such list. You also agree that you will not use these products for any purposes prohibited by United States law, including, without limitation, the development, design, manufacture or production of nuclear, missiles, or chemical or biological weapons.");
			// Ends with a trailing space, which stays in TermsText because nothing trims the parts
			// or the result.
			string termsPart13 = string.Format(
				"h. The laws of the State of Louisiana, excluding its conflicts of law rules, govern this license and your use of the Licensed Application. Your use of the Licensed Application may also be subject to other local, state, national, or international laws. ");

			
			// In a verbatim string every line break and the leading spaces of each following line
			// are copied into TermsText, so each part starts on a new line after a run of spaces,
			// and some lines also end with spaces. Placeholders {0} to {12} take parts 1 to 13 in
			// argument order. Adding a part needs both a new placeholder and a new argument,
			// because a placeholder without a matching argument throws FormatException.
			TermsText = string.Format(@"LICENSED APPLICATION END USER LICENSE AGREEMENT
                                                  {0}
                                                  {1} 
                                                  {2} 
                                                  {3}
                                                  {4} 
                                                  {5} 
                                                  {6}
                                                  {7}                                                
                                                  {8} 
                                                  {9} 
                                                  {10} 
                                                  {11} 
                                                  {12}",
			                          termsPart1, termsPart2, termsPart3, termsPart4, termsPart5, termsPart6, termsPart7,
			                          termsPart8, termsPart9, termsPart10, termsPart11, termsPart12, termsPart13);
		
		}
	}
}
