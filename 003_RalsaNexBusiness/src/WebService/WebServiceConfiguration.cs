/*
 * Picks the refill communicator for a pharmacy's type. Each type's communicator is built once, on first
 * use; a type with none (CarepointPharmacy, or no type, as on Pharmacy.NotSetPharmacy) gets the
 * DefaultCommunicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.WebService.WebServiceConfigurationFactory;

namespace RalsaNexBusiness.WebService
{
    public class WebServiceConfiguration
    {
        private readonly Services.WebServiceConfigurationFactory.WebServiceConfigurationCommunicatorCreator _creator;
        private readonly Dictionary<string, IWebServiceCommunicator> _communicators = new Dictionary<string, IWebServiceCommunicator>();

        public WebServiceConfiguration(Services.WebServiceConfigurationFactory.WebServiceConfigurationCommunicatorCreator creator)
        {
            _creator = creator;
        }

        public IWebServiceCommunicator DefaultCommunicator { get; set; }

        public IWebServiceCommunicator GetCommunicatorFor(string pharmacyType)
        {
            if (pharmacyType == null)
            {
                return DefaultCommunicator;
            }
            IWebServiceCommunicator communicator;
            lock (_communicators)
            {
                if (!_communicators.TryGetValue(pharmacyType, out communicator))
                {
                    communicator = _creator.Create(pharmacyType);
                    _communicators[pharmacyType] = communicator;
                }
            }
            return communicator ?? DefaultCommunicator;
        }

        /// <summary>
        /// The most recently filled prescription (by last_filled); the first when no date can be read, and
        /// null for an empty list.
        /// </summary>
        public Prescription GetNewestPrescription(List<Prescription> prescriptions, string pharmacyType)
        {
            Prescription newest = prescriptions.FirstOrDefault();
            var newestDate = DateTime.MinValue;
            foreach (var prescription in prescriptions)
            {
                DateTime lastFilled;
                if (DateTime.TryParse(prescription.last_filled, out lastFilled) && lastFilled > newestDate)
                {
                    newest = prescription;
                    newestDate = lastFilled;
                }
            }
            return newest;
        }
    }
}
