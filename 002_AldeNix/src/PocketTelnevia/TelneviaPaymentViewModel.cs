/*
 * Wizard view model for the payment step's questionnaire. Setting IsDeliverySelected rebuilds
 * QuestionsToShow, with delivery questions first and standard ones after. When delivery is off it
 * also drops stored answers to delivery questions. AllQuestionsAnswered checks that every shown
 * question has a non-empty response. QuestionsToShow starts null, so IsDeliverySelected or
 * RefreshData must be set or called before AllQuestionsAnswered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Web.Api;
using RalsaNexBusiness.Web.Api.Exceptions.Prescription;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Exceptions;
using AldeNix.Core.Wizard;

namespace AldeNix.PocketTelnevia
{
	public class TelneviaPaymentViewModel : IWizardViewModel
	{
		Dictionary<string, Answer> _answers;
		private bool _isDeliverySelected;
		private readonly IAppConfig _appConfig;
		private IList<Question> _questionsToShow;

		public TelneviaPaymentViewModel(IAppConfig appConfig)
		{
            _answers = new Dictionary<string, Answer>();
            _appConfig = appConfig;
		}

        public bool IsDeliverySelected
        {
            get { return _isDeliverySelected; }
            set 
            { 
                _isDeliverySelected = value;
                // Refreshes on every set, even if the value is unchanged, which also raises
                // OnQuestionsToShowUpdated.
                RefreshData();
            }
        }

        public IList<Question> StandardQuestions{ get { return _appConfig.Questions; } }
        public IList<Question> DeliveryQuestions{ get { return _appConfig.TelneviaDeliveryQuestions; } }

        public event Action OnQuestionsToShowUpdated;
        public IList<Question> QuestionsToShow
        {
            get { return _questionsToShow; }
            set 
            { 
                _questionsToShow = value;
                OnQuestionsToShowUpdated.RaiseIfNotNull();
            }
        }

        public Dictionary<string, Answer> Answers
        {
            get { return _answers; }
            // Replacing the dictionary means later RemoveHiddenAnswers calls act on the new one.
            set { _answers = value; }
        }

        public string Comment { get; set; }

        public void RefreshData()
        {
            UpdateQuestionsToShow();
            RemoveHiddenAnswers();
        }

        void UpdateQuestionsToShow()
        {
            var questions = new List<Question>();
            if (IsDeliverySelected)
                questions.AddRange(DeliveryQuestions);
            questions.AddRange(StandardQuestions);
            // Assigned through the property so listeners are notified of the new list.
            QuestionsToShow = questions;
        }

        void RemoveHiddenAnswers()
        {
            // Answers are keyed by question Id, and removing an Id that has no answer does
            // nothing.
            if (!IsDeliverySelected)
            {
                foreach (var question in DeliveryQuestions)
                    Answers.Remove(question.Id);
            }
        }

        public bool AllQuestionsAnswered()
        {
            // Example: an answer whose Response is "" counts as unanswered. An empty
            // QuestionsToShow returns true.
            return QuestionsToShow.All(question =>
                Answers.ContainsKey(question.Id) && !Answers[question.Id].Response.IsNullOrEmpty());
        }
	}
}
