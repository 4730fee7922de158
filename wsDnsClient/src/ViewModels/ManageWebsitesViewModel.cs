/*
 * Holds the editable list of blacklisted websites behind a dialog-driven view. Loading copies the
 * stored list from the settings service into an observable collection, adding and removing edit
 * only that collection, and saving writes it back as a JSON string. A small entry dialog is
 * modelled by IsOpen and WebsiteName: NewWebsiteCommand opens it, and closing it through Add or
 * Cancel clears the typed name. Saving is enabled only after a load has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Common.Data;
using Newtonsoft.Json;
using wsDnsClient.Channel;
using wsDnsClient.Services;
using wsDnsClient.UI;

namespace wsDnsClient.ViewModels
{
    public class ManageWebsitesViewModel : BaseViewModel
    {
        #region Properties
        private string mWebsiteName;
        /// <summary>
        /// Set by a successful load and cleared by a failed one; SaveCommandCanExecute returns it
        /// directly.
        /// </summary>
        private bool mIsLoaded;
        private ObservableCollection<string> mWebsiteList;
        /// <summary>
        /// Gets or sets a list of websites which are blacklisted
        /// </summary>
        public ObservableCollection<string> WebsiteList
        {
            get => mWebsiteList;
            set
            {
                mWebsiteList = value;
                RaisePropertyChanged(nameof(WebsiteList));
            }
        }
        private bool mIsOpen;
        /// <summary>
        /// Gets or sets is dialog open
        /// </summary>
        public bool IsOpen
        {
            get => mIsOpen;
            set
            {
                mIsOpen = value;
                RaisePropertyChanged(nameof(IsOpen));

                // Closing the dialog, whether through Add or Cancel, empties the name so the next
                // opening starts blank. The constructor's IsOpen = false also starts it empty.
                if (!value)
                {
                    WebsiteName = string.Empty;
                }
            }
        }
        /// <summary>
        /// Gets or set the website to be blacklisted
        /// </summary>
        public string WebsiteName
        {
            get => mWebsiteName;
            set
            {
                mWebsiteName = value;
                RaisePropertyChanged(nameof(WebsiteName));
            }
        }
        #endregion
        #region Services
        private readonly ISettingsService mSettingsService;
        #endregion

        #region Constructor
        public ManageWebsitesViewModel(ISettingsService settingsService, WSDnfClientCallback callback) : base(callback)
        {
            mSettingsService = settingsService;
            WebsiteList = new ObservableCollection<string>();
            IsOpen = false;

            AddCommand = new CustomCommand(AddCommandExecute, AddCommandCanExecute);
            SaveCommand = new CustomCommand(SaveCommandExecute, SaveCommandCanExecute);
            NewWebsiteCommand = new CustomCommand(NewWebsiteCommandExecute);
            RemoveCommand = new CustomCommand(RemoveCommandExecute);
            CancelCommand = new CustomCommand(CancelCommandExecute);
        }
        #endregion

        #region Commands
        public ICommand AddCommand { get; }
        public CustomCommand SaveCommand { get; private set; }
        public ICommand NewWebsiteCommand { get; }
        public ICommand RemoveCommand { get; }
        public CustomCommand CancelCommand { get; private set; }
        #endregion

        #region Methods
        public override void LoadedCommandExecute(object args)
        {
            try
            {
                WebsiteList?.Clear();
                var settings = mSettingsService.GetSettings();
                // If settings or its list is null, nothing is added, yet the load still counts as
                // done. A later save then stores an empty array "[]".
                settings?.BlacklistWebsites?.ForEach(website => WebsiteList.Add(website));
                mIsLoaded = true;
            }
            catch (Exception ex)
            {
                // A list that did not load cannot be saved, so it never overwrites the stored one.
                mIsLoaded = false;
                ToastNotification.RaiseError("Web Shield", ex.Message, 5);
            }
        }
        private void CancelCommandExecute(object obj)
        {
            IsOpen = false;
        }
        private bool SaveCommandCanExecute()
        {
            return mIsLoaded;
        }
        private void SaveCommandExecute(object obj)
        {
            // Produces a JSON array of the current entries, e.g. ["a.com","b.com"], stored as one
            // string under the blacklist_websites key. The service's return value is ignored.
            var blacklistWebsites = JsonConvert.SerializeObject(WebsiteList);
            mSettingsService.SetSettings(Settings.blacklist_websites.ToString(), blacklistWebsites);
        }
        private void NewWebsiteCommandExecute(object args)
        {
            IsOpen = true;
        }
        private bool AddCommandCanExecute() => !string.IsNullOrWhiteSpace(WebsiteName);
        private void AddCommandExecute(object args)
        {
            // No duplicate check is made, so the same name can appear twice. The add must come
            // before closing, because closing clears WebsiteName.
            WebsiteList.Add(WebsiteName);
            IsOpen = false;
        }
        private void RemoveCommandExecute(object args)
        {
            if (args == null)
            {
                return;
            }
            // Removes only the first entry equal to the argument's string form; a value not in the
            // list leaves it unchanged.
            WebsiteList.Remove(args.ToString());
        }
        #endregion
    }
}
