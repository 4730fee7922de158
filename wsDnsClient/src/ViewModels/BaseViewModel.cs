/*
 * Base for view models that exposes subscription and account state as WPF-bindable properties,
 * each setter raising PropertyChanged under its own name. Account data comes in through
 * UpdateAccountProperties, which also signals the computed HasValidSubscription. Account-updated
 * notifications and the loaded command both lead to RefreshSettings, which derived classes
 * override to do the reloading.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Data;
using wsDnsClient.Services;
using wsDnsClient.Channel;

namespace wsDnsClient.ViewModels
{
    public class BaseViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private SubscriptionType mSubscriptionType = SubscriptionType.Unknown;
        private string mSubscriptionTypeMessage;
        private bool mHasAccountDeactivated = false;

        public string SubscriptionTypeMessage
        {
            get { return mSubscriptionTypeMessage; }
            set 
            { 
                mSubscriptionTypeMessage = value;
                RaisePropertyChanged("SubscriptionTypeMessage");
            }
        }

        public SubscriptionType SubscriptionType
        {
            get { return mSubscriptionType; }
            set
            {
                mSubscriptionType = value;
                RaisePropertyChanged("SubscriptionType");
            }
        }

        public bool HasAccountDeactivated
        {
            get { return mHasAccountDeactivated; }
            set
            {
                mHasAccountDeactivated = value;
                RaisePropertyChanged("HasAccountDeactivated");
            }
        }
        /// <summary>
        /// Has no setter and raises no notification of its own, so UpdateAccountProperties raises
        /// it by name.
        /// </summary>
        public bool HasValidSubscription { 
            get
            {
                return this.SubscriptionType == SubscriptionType.Trial || this.SubscriptionType == SubscriptionType.Premium;
            } 
        }

        public BaseViewModel()
        {
            this.LoadedCommand = new CustomCommand(LoadedCommandExecute);
            SubscriptionType = SubscriptionType.Unknown;
        }
        /// <summary>
        /// Chains to the parameterless constructor first, so LoadedCommand exists before any
        /// notification arrives.
        /// </summary>
        public BaseViewModel(WSDnfClientCallback callback) : this()
        {
            callback.AccountUpdatedNotificationReceived += OnAccountUpdatedNotificationReceived;
        }

        public ICommand LoadedCommand { get; set; }

        public void OnAccountUpdatedNotificationReceived(object sender, AccountMetadata account)
        {
            // The notifying thread returns at once, while a pool worker blocks on
            // Dispatcher.Invoke so that RefreshSettings runs on the UI thread.
            Task.Run(() => { 
                App.Current.Dispatcher.Invoke(() => { 
                    RefreshSettings(); 
                });
            });
        }

        public void UpdateAccountProperties(AccountMetadata account)
        {
            if(account != null)
            {
                SubscriptionType subscriptionType;
                // If SubscriptionStatus doesn't parse, both properties keep their old values, yet
                // HasValidSubscription is still raised.
                if (Enum.TryParse(account.Subscription.SubscriptionStatus, out subscriptionType))
                {
                    this.SubscriptionType = subscriptionType;
                    // Trial with IsDeviceActivated false gives true; Unknown always gives false.
                    this.HasAccountDeactivated = this.SubscriptionType != SubscriptionType.Unknown && !account.IsDeviceActivated;
                }
                RaisePropertyChanged("HasValidSubscription");
            }
        }

        public virtual void LoadedCommandExecute(object args)
        {
            RefreshSettings();
        }

        public virtual void RefreshSettings()
        { 

        }
        public void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
