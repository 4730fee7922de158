/*
 * Bindable account details: each setter stores the new value and then calls RaisePropertyChanged
 * with the property's name. Change notice is raised even when the value is unchanged. Every field
 * is a plain string, including the subscription end date, so no parsing or validation happens
 * here.
 */
using wsDnsClient.ViewModels;

namespace wsDnsClient.Models
{
    public class User : BaseViewModel
    {
        private string mId;
        private string mEmail;
        private string mDisplayName;
        private string mSubscriptionType;
        private string mSubscriptionEndDate;
        private string mPlanDescription;
        private string mSubscriptionStatus;
        private string mDeviceStatus;

        /// <summary>
        /// The property names are passed as string literals. They must be edited by hand if a
        /// property is renamed, or bound views stop updating.
        /// </summary>
        public string Id { get => mId; set { mId = value; RaisePropertyChanged("Id"); } }

        public string Email { get => mEmail; set { mEmail = value; RaisePropertyChanged("Email"); } }

        public string DisplayName { get => mDisplayName; set { mDisplayName = value; RaisePropertyChanged("DisplayName"); } }

        public string SubscriptionType { get => mSubscriptionType; set { mSubscriptionType = value; RaisePropertyChanged("SubscriptionType"); } }
        /// <summary>
        /// The end date is kept as text and shown exactly as supplied; no date conversion takes
        /// place.
        /// </summary>
        public string SubscriptionEndDate { get => mSubscriptionEndDate; set { mSubscriptionEndDate = value; RaisePropertyChanged("SubscriptionEndDate"); } }
        public string SubscriptionStatus 
        {
            get => mSubscriptionStatus;
            set 
            { 
                mSubscriptionStatus = value; 
                RaisePropertyChanged("SubscriptionStatus"); 
            }
        }

        public string PlanDescription { get => mPlanDescription; set { mPlanDescription = value; RaisePropertyChanged("PlanDescription"); } }

        public string DeviceStatus { get => mDeviceStatus; set { mDeviceStatus = value; RaisePropertyChanged("DeviceStatus"); } }
    }
}
