/*
 * Wizard view model for the delivery step. It lists pharmacies from the repository and offers only
 * the delivery options at least one pharmacy supports. Setting SelectedDeliveryOptions raises
 * OnDeliveryMethodChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using AldeNix.Core.Wizard;
using RalsaNexBusiness.Extensions;

namespace AldeNix.PocketTelnevia
{
	public class TelneviaDeliveryViewModel : IWizardViewModel
	{
		private readonly PharmacyRepository _pharmacyRepository;
		private DeliveryOptions _selectedDeliveryOptions;

		public TelneviaDeliveryViewModel(PharmacyRepository pharmacyRepository)
		{
			_pharmacyRepository = pharmacyRepository;
		}

		public event Action OnDeliveryMethodChanged;

		public IList<Pharmacy> Pharmacies
		{
			// Each access calls the repository again.
			get { return _pharmacyRepository.GetAllPharmacies(); }
		}

		public string[] AvailableDeliveryOptionLabels
		{
			get { return GetAvailableDeliveryOptionLabels(); }
		}

		public string SelectedLocationId { get; set; }

		public DeliveryOptions SelectedDeliveryOptions
		{
			get { return _selectedDeliveryOptions; }
			set
			{
				_selectedDeliveryOptions = value;
				// Raised on every set, even when the value is unchanged.
				OnDeliveryMethodChanged.RaiseIfNotNull();
			}
		}

        string[] GetAvailableDeliveryOptionLabels()
        {
            // Example: if OptionList holds A, B, C and pharmacies support only A and C, the labels
            // are those two in OptionList order. Pharmacies is fetched again for each option
            // checked.
            return DeliveryOptions.OptionList
                .Where(option => Pharmacies.Any(p => p.HasDeliveryMethod(option)))
                .Select(option => option.ToString()).ToArray();
        }
	}
}
