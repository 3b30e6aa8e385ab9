/*
 * Shows the summary page of a refill request and submits it. From stores every input in the
 * fragment's arguments: location, submission method, delivery option, comments, a JSON profile and
 * Rx numbers. OnCreate takes the questions, summary note and response handler from the
 * IoC-resolved app config, and the view shows the patient name, pharmacy, Rx numbers and one input
 * view per question. Submit checks required answers, saves answers to shared preferences and fills
 * defaults. It then runs the web-service submission on a thread-pool thread and reports back on
 * the UI thread, through the response handler or by opening RefillResponseActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.WebService;
using AldeNix.Core;
using AldeNix.Core.Extensions;
using AldeNix.Mixpanel;
using AldeNix.PocketRefills.Questions;
using RalsaNexBusiness.Repositories;
using AldeNix.PocketRefills.Questions.Views;

namespace AldeNix.PocketRefills
{
    public class ReviewFragment : Android.Support.V4.App.Fragment
    {
        private const string ARG_LOCATION_ID = "location_id";
        private const string ARG_SUBMISSION_METHOD = "submission_method";
        private const string ARG_DELIVERY_OPTION = "delivery_option";
        private const string ARG_COMMENTS = "comments";
        private const string ARG_PROFILE = "profile";
        private const string ARG_RX_NUMBERS = "rx_numbers";
        /// <summary>
        /// Request code that OnActivityResult matches to close the host activity once the response
        /// screen returns.
        /// </summary>
        private const int RESPONSE_REQUEST_CODE = 9;

        private LinearLayout questionContainer;
        private AldeNix.Core.ProgressDialog progressDialog;
        private IList<Question> questions;
        /// <summary>
        /// Answers keyed by question id; only questions the user has changed appear here until
        /// SetDefaultAnswers adds the rest just before submission.
        /// </summary>
        private readonly Dictionary<string, Answer> answers = new Dictionary<string, Answer>();
        private string refillNote;

        private IRefillResponseHandler ResponseHandler { get; set; }

        public ReviewFragment()
        {
        }

        /// <summary>
        /// Inputs go into the argument bundle, which Android restores with the fragment, so later
        /// code reads them through Arguments rather than fields.
        /// </summary>
        public static ReviewFragment From(string locationId,
                                          string submissionMethod,
                                          string deliveryOption,
                                          string comments,
                                          string profileJson,
                                          string[] rxNumbers)
        {
            var frag = new ReviewFragment();
            var args = new Bundle();

            args.PutString(ARG_LOCATION_ID, locationId);
            args.PutString(ARG_SUBMISSION_METHOD, submissionMethod);
            args.PutString(ARG_DELIVERY_OPTION, deliveryOption);
            args.PutString(ARG_COMMENTS, comments);
            args.PutString(ARG_PROFILE, profileJson);
            args.PutStringArray(ARG_RX_NUMBERS, rxNumbers);

            frag.Arguments = args;
            return frag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Keeps this instance, with its questions and answers dictionary, across configuration
            // changes instead of creating a new one.
            RetainInstance = true;

            var config = TinyIoCContainer.Current.Resolve<IAppConfig>();
            questions = config.Questions;
            refillNote = config.RefillSummaryNote;
            ResponseHandler = config.RefillResponseHandler;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var root = inflater.Inflate(Resource.Layout.fragment_submission_review, container, false);
            var refillNoteView = root.FindViewById<TextView>(Resource.Id.refillNote);
            refillNoteView.Text = refillNote;
            // The note row is hidden when the config supplies no note text.
            if (refillNoteView.Text.IsNullOrEmpty())
                refillNoteView.Visibility = ViewStates.Gone;

            questionContainer = root.FindViewById<LinearLayout>(Resource.Id.questionContainer);
            AddQuestions(root);

            root.FindViewById(Resource.Id.submitButton).Click += (s, e) => OnSubmit();

            var profile = GetProfile();
            var rxNumbers = Arguments.GetStringArray(ARG_RX_NUMBERS);
            // Null names become empty and Trim removes the leftover space; firstName "A" with
            // lastName null gives "A " and then "A".
            var names = string.Format("{0} {1}", (profile.firstName ?? string.Empty), (profile.lastName ?? string.Empty)).Trim();
            root.FindViewById<TextView>(Resource.Id.names).Text = names;

            // The displayed pharmacy comes from the profile's location_id, while DoSubmission uses
            // the location_id argument.
            var pharmacy = GetPharmacy(profile.location_id);

            root.FindViewById<TextView>(Resource.Id.pharmacy).Text = pharmacy.display_name;

            // Shows one Rx number per line.
            var numbers = string.Join("\n", rxNumbers);
            root.FindViewById<TextView>(Resource.Id.numbers).Text = numbers;

            return root;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // The retained fragment outlives its views, so the container reference is dropped with
            // the view.
            questionContainer = null;
        }

        private Pharmacy GetPharmacy(string locationId)
        {
            var pharmacyRepository = TinyIoCContainer.Current.Resolve<PharmacyRepository>();
            return pharmacyRepository.GetPharmacyFor(locationId);
        }

        private void AddQuestions(View root)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Activity);
            // With no questions, the section's border and spacer are hidden; the loop below then
            // adds nothing.
            if (questions.Count == 0)
            {
                HideQuestionsSectionsHeader(root);
            }

            foreach (var question in questions)
            {
                // Each question view is pre-filled with the response last saved under the
                // question's id, or empty when none was saved.
                var view = QuestionViewFactory.GetView(Context, question, preferences.GetString(question.Id, String.Empty));
                // The handler captures this iteration's question and view and overwrites that
                // question's entry on each change.
                view.AnswerChanged += () => answers[question.Id] = view.Answer;
                questionContainer.AddView(view);
            }
        }

        private void HideQuestionsSectionsHeader(View root)
        {
            root.FindViewById(Resource.Id.questionsTopBorder).Visibility = ViewStates.Gone;
            root.FindViewById(Resource.Id.questionsTopSpacer).Visibility = ViewStates.Gone;
        }

        private void OnSubmit()
        {
            // Validation stops submission before anything is stored or sent.
            if (!ValidateAnswers())
            {
                return;
            }
            // SaveAnswers runs before SetDefaultAnswers, so the stored pre-fills come from what
            // the user entered, not from defaults.
            SaveAnswers();

            SetDefaultAnswers();
            PerformSubmission();
        }

        private bool ValidateAnswers()
        {
            foreach (var question in questions)
            {
                // A required question fails when it has no entry or its response is null or empty;
                // the first failure shows a toast and returns false.
                if (question.Required && (!answers.ContainsKey(question.Id) || string.IsNullOrEmpty(answers[question.Id].Response)))
                {
                    Context.MakeToast("Please answer required questions (*)", false);
                    return false;
                }
            }
            return true;
        }

        private void SetDefaultAnswers()
        {
            foreach (var question in questions)
            {
                // Untouched questions get an entry with an empty response.
                if (!answers.ContainsKey(question.Id))
                {
                    answers.Add(question.Id, new Answer(question.Text, String.Empty));
                }
                // Any empty response is then replaced by the question's optional default, or by an
                // empty string when that default is null.
                if (String.IsNullOrEmpty(answers[question.Id].Response))
                {
                    var defaultResponse = question.DefaultResponseIfOptional ?? string.Empty;
                    answers[question.Id] = new Answer(question.Text, defaultResponse);
                }
            }
        }

        private void SaveAnswers()
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Activity);
            ISharedPreferencesEditor editor = preferences.Edit();
            foreach (var answer in answers)
            {
                // Each response is stored under its question id, the same key AddQuestions reads
                // to pre-fill.
                editor.PutString(answer.Key, answer.Value.Response);
            }
            // Commit writes to storage synchronously, here on the UI thread.
            editor.Commit();
        }

        private void PerformSubmission()
        {
            // The dialog is kept in a field so the UI-thread callback below can dismiss it.
            progressDialog = AldeNix.Core.ProgressDialog.Show(Activity, "Submitting Refill Request", "Submitting");
            var mixpanelPageViewEvent = new MixpanelPageViewEvent("Refill", "Manual Entry Start");
            // Count records how many Rx numbers this request contains.
            mixpanelPageViewEvent.AddProperty("Count", Arguments.GetStringArray(ARG_RX_NUMBERS).Length);
            MixpanelService.Track(mixpanelPageViewEvent, Context);

            // DoSubmission, including the web-service call, runs off the UI thread; all dialog,
            // handler and activity work is posted back through RunOnUiThread.
            ThreadPool.QueueUserWorkItem(state =>
            {
                var result = DoSubmission();
                Activity.RunOnUiThread(() =>
                {
                    progressDialog.Dismiss();
                    // A single result goes to the response handler with hasProfile, which is true
                    // when the profile's id is not -1. Multiple results open the response screen
                    // instead.
                    if (result.SingleResult)
                    {
                        var hasProfile = GetProfile().profileId != -1;
                        if (result.AllSucceeded)
                        {
                            ResponseHandler.OnSuccess(Activity, hasProfile);
                        }
                        else
                        {
                            ResponseHandler.OnFailure(Activity, result.SingleResultMessage, hasProfile);
                        }
                    }
                    else
                    {
                        // The results are handed over through this shared property, not through
                        // the intent.
                        AppConfig.i.ActivityArguments = result.RefillResults;
                        var intent = new Intent(Activity, typeof(RefillResponseActivity));
                        StartActivityForResult(intent, RESPONSE_REQUEST_CODE);
                    }
                });
            });
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Any return from the response screen, whatever its result code, finishes the host
            // activity with Result.Ok.
            if (requestCode == RESPONSE_REQUEST_CODE)
            {
                Activity.SetResult(Result.Ok);
                Activity.Finish();
            }
        }

        private SubmissionResult DoSubmission()
        {
            // This failure result is returned unchanged when any step below throws, because the
            // catch only logs.
            var result = new ValidationResult(false, "submission failed").GetSubmissionResult();
            try
            {
                var pharmacyRepository = TinyIoCContainer.Current.Resolve<PharmacyRepository>();
                var company = CompanyRepository.i.Company;

                var method = SubmissionMethod.GetSubmissionMethodFor(Arguments.GetString(ARG_SUBMISSION_METHOD));
                var pharmacy = pharmacyRepository.GetPharmacyFor(Arguments.GetString(ARG_LOCATION_ID));
                var comments = Arguments.GetString(ARG_COMMENTS);
                var profile = GetProfile();
                var deliveryOption = Arguments.GetString(ARG_DELIVERY_OPTION);
                var rxNumbers = Arguments.GetStringArray(ARG_RX_NUMBERS);
                var requestData = CreateRequestData(method, pharmacy, comments, profile, company, deliveryOption, rxNumbers);

                // The delivery option is saved as the default before sending; refills are saved
                // locally only when the profile has a non-blank user name.
                SaveDeliveryOption(deliveryOption);

                if (!string.IsNullOrWhiteSpace(profile.userName))
                {
                    SaveRefills(rxNumbers, profile);
                }

                var webServiceConfiguration = TinyIoCContainer.Current.Resolve<WebServiceConfiguration>();
                // The service used is chosen by the pharmacy's type.
                result = webServiceConfiguration.GetCommunicatorFor(pharmacy.type)
                    .Service.ValidateAndSubmitRefillRequest(requestData);
            }
            catch (Exception e)
            {
                Logger.i.Error("ralsanex", "SubmitRefillRequest error : {0} {1}", e.Message, e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Saves the profile first. Then, for each Rx number, it updates the refill that exists for
        /// that profile or creates a new one, and stamps last_submit_date with local time.
        /// </summary>
        private void SaveRefills(string[] rxNumbers, Profile profile)
        {
            var profileRepository = TinyIoCContainer.Current.Resolve<ProfileRepository>();
            var refillRepository = TinyIoCContainer.Current.Resolve<RefillRepository>();

            profileRepository.SaveProfile(profile);

            rxNumbers.ToList().ForEach(rx =>
            {
                var refill = refillRepository.GetRefillWith(rx, profile);
                if (refill == null)
                {
                    refill = new Refill();
                    refill.profile_id = profile.profileId;
                    refill.rx_number = rx;
                }
                refill.last_submit_date = DateTime.Now;
                refillRepository.Save(refill);
            });
        }

        private void SaveDeliveryOption(string option)
        {
            var preferences = TinyIoCContainer.Current.Resolve<RalsaNexBusiness.Preferences.IPreferences>();
            preferences.setDefaultDeliveryOption(option);
        }

        private RefillRequestData CreateRequestData(SubmissionMethod method,
            Pharmacy pharmacy, string comment, Profile profile, Company company,
            string deliveryOption, string[] rxNumbers)
        {
            var request = new RefillRequestData();
            request.Method = method;
            // Comments are sent only when the pharmacy allows them; otherwise an empty string is
            // sent.
            request.Comment = pharmacy.allows_comments ? comment : string.Empty;
            request.Profile = profile;
            request.LocationId = pharmacy.location_id;
            request.Company = company;
            request.PickupTypeSelected = deliveryOption;
            // Every entry in answers is sent, which after SetDefaultAnswers includes each
            // configured question.
            request.AdditionalQuestions = answers.Select(kv => kv.Value).ToList();
            // Each prescription carries the request's location id as its store_no.
            request.Prescriptions = rxNumbers.Select(rx => new Prescription { rx_number = rx, store_no = request.LocationId }).ToList();

            return request;
        }

        /// <summary>
        /// Sets options on the shared JSON instance and parses the profile argument anew on each
        /// call, so each caller gets its own Profile object.
        /// </summary>
        private Profile GetProfile()
        {
            var serializer = RalsaNexBusiness.fastJson.JSON.Instance;
            serializer.UseSerializerExtension = false;
            serializer.UseOptimizedDatasetSchema = false;
            return serializer.ToObject<Profile>(Arguments.GetString(ARG_PROFILE));
        }
    }
}
