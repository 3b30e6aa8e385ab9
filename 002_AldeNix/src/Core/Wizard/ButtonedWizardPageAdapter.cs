/*
 * Runs a page-by-page wizard with a single next button: it tracks the current step as an index
 * into a page list, validates and saves the current page before moving forward, and keeps the
 * button's label in step with the position. A nested builder collects the pages, button, callbacks
 * and submit label. The private constructor wires the callbacks into private events, which are
 * raised as the step changes. Stepping back from the first page raises the escape callback instead
 * of moving, and stepping forward from the last page raises the completion callback instead of
 * moving.
 */
using System;
using Android.Widget;
using RalsaNexBusiness.Extensions;

namespace AldeNix.Core.Wizard
{
    public class ButtonedWizardPageAdapter

    {
        /// <summary>
        /// Only the page list, button and escape action are given up front; the other settings are
        /// optional, and each setter returns the builder so calls can be chained before Build.
        /// </summary>
        public class Builder
        {
            private readonly PageList _pages;
            private Action _onCompleted;
            private Action _onNextPressed;
            private Action _onBackPressed;
            private readonly Action _onEscaped;
            private readonly Button _nextButton;
            private string _submitText;

            public Builder(PageList pages, Button nextButton, Action onEscaped)
            {
                _pages = pages;
                _nextButton = nextButton;
                _onEscaped = onEscaped;
            }

            public Builder WithBackPressedAction(Action onBackPressed)
            {
                _onBackPressed = onBackPressed;
                return this;
            }

            public Builder WithNextPressedAction(Action onNextPressed)
            {
                _onNextPressed = onNextPressed;
                return this;
            }

            public Builder WithCompletedAction(Action onCompleted)
            {
                _onCompleted = onCompleted;
                return this;
            }

            public Builder WithSubmitText(string submitText)
            {
                _submitText = submitText;
                return this;
            }

            public ButtonedWizardPageAdapter Build()
            {
                return new ButtonedWizardPageAdapter(_pages, _nextButton, _submitText, _onEscaped, _onBackPressed, _onNextPressed, _onCompleted);
            }
        }

        private const string DEFAULT_SUBMIT_TEXT = "Submit";

        private readonly PageList _pages;
        private readonly Button _nextButton;
        private string _submitButtonText;

        private ButtonedWizardPageAdapter(PageList pages = null, Button nextButton = null, string submitText = null, Action onEscaped = null, Action onBackPressed = null, Action onNextPressed = null, Action onCompleted = null)
        {
            CurrentStep = 0;
            _pages = pages;
            _nextButton = nextButton;
            SubmitButtonText = submitText;

            OnEscaped += onEscaped;
            OnBackPressed += onBackPressed;
            OnNextPressed += onNextPressed;
            OnCompleted += onCompleted;

            if (nextButton != null)
                nextButton.Text = ButtonText;
        }

        /// <summary>
        /// A null submit text, as when the builder never set one, falls back to the default label.
        /// </summary>
        private string SubmitButtonText
        {
            get
            {
                return _submitButtonText == null ?
                    DEFAULT_SUBMIT_TEXT :
                    _submitButtonText;
            }
            set { _submitButtonText = value; }
        }

        private string ButtonText
        {
            // The button names where it leads: with three pages at step 0 it shows page 1's title,
            // and at step 2 it shows the submit text.
            get { return IsOnLastStep ? SubmitButtonText : NextPage.Title; }
        }

        public int CurrentStep { get; set; }

        public int LastStep
        {
            get { return _pages.Count - 1; }
        }

        public bool IsOnLastStep
        {
            get { return CurrentStep == LastStep; }
        }

        public ContentPage NextPage
        {
            get { return IsOnLastStep ? null : _pages[CurrentStep + 1]; }
        }

        public ContentPage CurrentPage
        {
            get { return _pages[CurrentStep]; }
        }

        public ContentPage PreviousPage
        {
            get { return CurrentStep == 0 ? null : _pages[CurrentStep - 1]; }
        }

        private event Action OnEscaped;
        private event Action OnBackPressed;
        private event Action OnNextPressed;
        private event Action OnCompleted;

        public bool TryStepBack()
        {
            StepBack();
            return true;
        }

        private void StepBack()
        {
            if (CurrentStep == 0)
            {
                OnEscaped.RaiseIfNotNull();
            }
            else
            {
                // The back handlers run before the index drops, so they still see the page being
                // left.
                OnBackPressed.RaiseIfNotNull();
                CurrentStep--;
                _nextButton.Text = ButtonText;
            }
        }

        public bool TryStepForward()
        {
            // A page that fails validation keeps the wizard where it is, and nothing is sent to
            // the view model.
            if (!CurrentPage.Validate())
                return false;

            CurrentPage.SendDataToViewModel();
            StepForward();
            return true;
        }

        private void StepForward()
        {
            if (IsOnLastStep)
            {
                // On the last page the index stays put, so each later press that passes validation
                // saves the page again and raises completion again.
                OnCompleted.RaiseIfNotNull();
            }
            else
            {
                OnNextPressed.RaiseIfNotNull();
                CurrentStep++;
                _nextButton.Text = ButtonText;
            }
        }
    }
}
