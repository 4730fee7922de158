/*
 * Holds one subscription option's activation text, description and premium-badge visibility for
 * binding. Each setter stores the value and raises a change notification through the base view
 * model, even when the value is unchanged, so bound views refresh on every assignment.
 */
using System.Windows;
using wsDnsClient.ViewModels;

namespace wsDnsClient.Models
{
    public class SubscriptionProperties : BaseViewModel
    {
        private string _activationOption;
        private string _description;
        private Visibility _isPremium;

        public string ActivationOption
        {
            get => _activationOption;
            set
            {
                _activationOption = value;
                this.RaisePropertyChanged("ActivationOption");
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                this.RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// This is a Visibility rather than a bool, so a view element's visibility can bind to it
        /// directly.
        /// </summary>
        public Visibility IsPremium
        {
            get => _isPremium;
            set
            {
                _isPremium = value;
                this.RaisePropertyChanged("IsPremium");
            }
        }
    }
}
