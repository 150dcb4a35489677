/*
 * Edits the contact details for the issue, starting from any contact already in local storage.
 * Each field setter marks the form dirty, and every property change re-checks SaveCommand through
 * CanSave. CanSave needs a change, a valid email and a non-blank name. Saving writes a Contact to
 * storage and navigates back with a "contactInfo" query value. GoBackWithSaving takes the same
 * path, but only when CanSave passes.
 */
using System;
using System.ComponentModel;
using Microsoft.Maui.Controls;
using TyckTill.Helpers;
using TyckTill.Models;
using TyckTill.Services;

namespace TyckTill.ViewModels
{
    public class ContactPageViewModel : BaseViewModel
    {
        public string FullName
        {
            get => _fullName;
            set
            {
                // An unchanged value returns here, so assigning the same text again neither marks
                // the form dirty nor raises change events.
                if (value == _fullName)
                    return;

                // Set before SetProperty so that the change event it raises, which re-checks
                // SaveCommand, already sees the form as dirty.
                IsDirty = true;
                SetProperty(ref _fullName, value);
                OnPropertyChanged(nameof(NameValid));
            }
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                if (value == _phoneNumber)
                    return;

                IsDirty = true;
                SetProperty(ref _phoneNumber, value);
            }
        }
        public string AlternativePhoneNumber
        {
            get => _alternativePhoneNumber;
            set
            {
                if (value == _alternativePhoneNumber)
                    return;

                IsDirty = true;
                SetProperty(ref _alternativePhoneNumber, value);
            }
        }

        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                if (value == _emailAddress)
                    return;

                IsDirty = true;
                SetProperty(ref _emailAddress, value);
                OnPropertyChanged(nameof(EmailValid));
            }
        }

        public bool EmailValid => EmailUtil.IsValidEmailAddress(_emailAddress);

        public bool NameValid => !string.IsNullOrWhiteSpace(_fullName);

        /// <summary>
        /// Compares the stored category's title while ignoring case under the current culture. With
        /// no stored category the title is null, which gives false.
        /// </summary>
        public bool IsFelanmälan => string.Equals(_category?.Title, "Felanmälan", StringComparison.CurrentCultureIgnoreCase);

        public Command SaveCommand { get; }

        public ContactPageViewModel(ILocalStorage localStorage)
            : base(PageType.HelpPage_Contact)
        {
            _localStorage = localStorage;
            Title = "Kontaktuppgifter";

            SaveCommand = new Command(Save, CanSave);
            // Any property change, including the validity flags, refreshes whether SaveCommand can
            // run.
            PropertyChanged += (_, __) => SaveCommand.ChangeCanExecute();
        }

        public void Initialize()
        {
            _category = _localStorage.GetValue<Category>(StorageType.Category);
            var contactInfo = _localStorage.GetValue<Contact>(StorageType.Contact);

            // Assigning through the setters marks the form dirty whenever a stored value differs
            // from the field. With no stored contact, null replaces the empty-string defaults.
            FullName = contactInfo?.Name;
            EmailAddress = contactInfo?.Email;
            PhoneNumber = contactInfo?.PhoneNumber;
            AlternativePhoneNumber = contactInfo?.AlternativPhoneNumber;

            // Raised by hand because IsFelanmälan depends on _category, which is only set here.
            OnPropertyChanged(nameof(IsFelanmälan));
        }

        private bool CanSave()
        {
            return IsDirty && EmailValid && NameValid;
        }

        protected override void GoBackWithSaving()
        {
            // When saving is not allowed, nothing is stored and no navigation happens, so the page
            // stays open.
            if (CanSave())
                Save();
            else
            {
                // Trigger error-messages
                OnPropertyChanged(nameof(EmailAddress));
                OnPropertyChanged(nameof(NameValid));
            }
        }

        private async void Save()
        {
            await _localStorage.SetValue(StorageType.Contact, new Contact
            {
                Email = _emailAddress,
                Name = _fullName,
                PhoneNumber = _phoneNumber,
                AlternativPhoneNumber = _alternativePhoneNumber
            });

            await Shell.Current.GoToAsync(
                $"..?contactInfo={(EmailValid ? "Kontaktuppgifter angivna" : "")}", true);
        }

        private string _emailAddress = string.Empty;
        private string _fullName = string.Empty;
        private string _phoneNumber = string.Empty;
        private string _alternativePhoneNumber = string.Empty;
        private Category _category;
        private readonly ILocalStorage _localStorage;
    }
}
